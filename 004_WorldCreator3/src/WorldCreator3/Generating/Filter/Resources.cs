namespace WorldCreator3.Generating.Filter
{
    /// <summary>
    /// Shader names of the filters, in the form BufferedPipeline takes (it adds folder and
    /// extension).
    /// </summary>
    static class Resources
    {
        public static class Shaders
        {
            public static class Filter
            {
                public const string FilterTalus = nameof(FilterTalus);
                public const string FilterTerrace2 = nameof(FilterTerrace2);
                public const string FilterVoronoi = nameof(FilterVoronoi);
                public const string FilterWind = nameof(FilterWind);
                public const string FilterZeroEdge = nameof(FilterZeroEdge);
            }
        }
    }

    static class EmbeddedResources
    {
        /// <summary>
        /// Turns the compiled file name of a process compute shader ("FilterCurve.comp.spv") into
        /// the shader name BufferedPipeline takes ("FilterCurve").
        /// </summary>
        public static string ContentShadersProcessCompute(string fileName) => fileName.Replace(".comp.spv", "");
    }
}
