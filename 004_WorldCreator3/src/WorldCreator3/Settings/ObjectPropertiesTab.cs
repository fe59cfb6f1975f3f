namespace WorldCreator3.Settings
{
    /// <summary>
    /// The properties tab that holds the filters (the biomes tab).
    /// </summary>
    static class ObjectPropertiesTab
    {
        public const PropertyTab Filter = PropertyTab.Biomes;
    }
}
