namespace WorldCreator3.Generating.Filter.Base;

/// <summary>
/// How a biome's base shape joins its parent. None skips the join; the shader receives the
/// integer value.
/// </summary>
public enum BaseShapeOperation
{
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
