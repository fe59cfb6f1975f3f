namespace WorldCreator3.Render.Gradient;

/// <summary>
/// Node names the gradient presets look their nodes up by, and the texture they splat with.
/// </summary>
static class Constants
{
    public const string Height = nameof(Height);
    public const string Slope = nameof(Slope);
    public const string Splatting = nameof(Splatting);
    public const string RocksMaterial = "Textures/Rocks.png";
}
