namespace WorldCreator3.Settings;

/// <summary>
/// The map slots of an imported material. Each value equals the SubstanceMaterialType of the same
/// name, because both index the same five-slot arrays; unlike that enum it has no None, so every
/// value it lists is a slot.
/// </summary>
public enum ImportTextureType
{
    Albedo = (int)SubstanceMaterialPattern.SubstanceMaterialType.Albedo,
    Roughness = (int)SubstanceMaterialPattern.SubstanceMaterialType.Roughness,
    Normal = (int)SubstanceMaterialPattern.SubstanceMaterialType.Normal,
    AmbientOcclusion = (int)SubstanceMaterialPattern.SubstanceMaterialType.AmbientOcclusion,
    Displacement = (int)SubstanceMaterialPattern.SubstanceMaterialType.Displacement,
}
