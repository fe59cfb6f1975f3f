namespace WorldCreator3.Settings
{
    /// <summary>
    /// Slots of SubstanceInfo's texture arrays; HeightMapReduced is the highest.
    /// </summary>
    public enum TextureId
    {
        BaseColor,
        Normal,
        Roughness,
        AmbientOcclusion,
        Height,
        HeightMapReduced
    }
}
