namespace Controls.Previews
{
    /// <summary>
    /// The map row of the Minimap panel: the root biome's map preview, which covers the whole
    /// terrain and is moved and zoomed with the mouse like a biome's map panel.
    /// </summary>
    internal class MapAttribute(
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    : Controls.Base.BaseControl(name, WorldCreator3.Settings.PropertyChangedType.Nothing, false)
    {
        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            res.AddGet(new MapPreviewControl(WorldCreator3.WorldCreator.Properties.BiomeSettings.RootBiome)
            {
                HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill
            });

            return res;
        }
    }
}
