namespace WorldCreator3.Render.Gradient;

/// <summary>
/// The gradient layer a preset fills.
/// </summary>
public enum GradientLayer
{
    All,
    Slope,
    Ground,
    Snow,
    Sediment,
    Vegetation,
}
