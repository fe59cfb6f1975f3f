namespace WorldCreator3.Generating.Filter.Base;

/// <summary>
/// Base shape shader names; BaseShapeFilter loads Shader/BaseShape/&lt;name&gt;.comp.
/// </summary>
static class Shaders
{
    public static class Shader
    {
        /// <summary>
        /// The names become file names, so spelling and case have to match the files.
        /// </summary>
        public const string GenIslandConfigShader = "island";
        public const string GenMountainConfigShader = "mountain";
        public const string GenMountainRangeConfigShader = "mountainrange";
        public const string GenMountainVoronoiConfigShader = "mountainvoronoi";
        public const string GenNoiseConfigShader = "noise";
    }
}
