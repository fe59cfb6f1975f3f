namespace WorldCreator3.Settings;

/// <summary>
/// The part of the selected biome whose settings panel is open.
/// </summary>
public enum BiomeProperty
{
    None,
    Map,
    CustomBaseShape,
    Filters,
    Materials,
    Biome,
    Foliage,
}

/// <summary>
/// How a project is stored. Projects save the name and read it back with Enum.TryParse.
/// </summary>
public enum ProjectType
{
    Folder,
    Package,
    WorkingFileAbsolutePaths,
    WorkingFileRelativePaths,
    // The single-file kind the save dialog starts with, and the failsafe save's kind: both are
    // written as the working file that Save and Load handle.
    World = WorkingFileAbsolutePaths,
    Default = WorkingFileAbsolutePaths,
}

/// <summary>
/// The main tabs, in the order the tab view shows them. Biomes, the default, is where the base
/// shape is edited.
/// </summary>
public enum PropertyTab
{
    Biomes,
    Lighting,
    Save,
    Settings,
}

/// <summary>
/// Where a texture's material comes from. None, the default, turns the material settings off.
/// </summary>
public enum MaterialType
{
    None,
    Textures,
    Substance,
    PBR,
}

/// <summary>
/// None, the default, uses no gradient; Biome uses the biome's gradient; Custom uses the layer's
/// own gradient asset.
/// </summary>
public enum GradientType
{
    None,
    Biome,
    Custom,
}

/// <summary>
/// Terrain cell size in metres. Meter_1, the default, is the size PrecisionToFactor falls back to.
/// </summary>
public enum PrecisionEnum
{
    Meter_1,
    Meter_2,
    Meter_4,
    Meter_1_2,
    Meter_1_4,
    Meter_1_8,
}

/// <summary>
/// Marks the settings object that a biome's filter or texture entry holds.
/// </summary>
public interface IBiomeSettings
{
}

/// <summary>
/// Marks the tree nodes that a TreeView shows: biomes and distributions.
/// </summary>
public interface IBiomeNode
{
}
