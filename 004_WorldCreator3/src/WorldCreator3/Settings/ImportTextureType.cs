namespace WorldCreator3.Settings;

/// <summary>
/// The map slots of an imported material. The members stand in the order of
/// SubstanceMaterialPattern.SubstanceMaterialType, so each has that enum's value of the same name:
/// both index the same five-slot arrays. Unlike that enum it has no None, so every value it lists
/// is a slot.
/// </summary>
public enum ImportTextureType
{
    Albedo,
    Roughness,
    Normal,
    AmbientOcclusion,
    Displacement,
}
