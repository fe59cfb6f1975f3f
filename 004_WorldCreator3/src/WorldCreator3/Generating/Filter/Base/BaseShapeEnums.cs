namespace WorldCreator3.Generating.Filter.Base;

/// <summary>
/// How a biome's base shape joins its parent. None skips the join; the shader receives the
/// integer value. A new biome holds 0 (Biome.Operation is initialised with new()), so 0 is an
/// operation that generates; GenerateTexture passes 255 for a shape drawn alone.
/// </summary>
public enum BaseShapeOperation
{
    Overwrite,
    Add,
    Max,
    Min,
    None,
}

// The noise settings below are packed as int indices into the noise shader's constants.

public enum NoiseType
{
    Wave,
    Voronoi,
}

public enum FractalType
{
    Single,
    Ridged,
}

public enum CellularOutput
{
    DistanceToEdge,
    DistanceSmooth,
}

public enum CellularDistanceMode
{
}

public enum IslandDistribution
{
    Number,
    Percentage,
}
