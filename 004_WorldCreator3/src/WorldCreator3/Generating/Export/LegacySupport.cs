namespace WorldCreator3.Generating.Export;

static class LegacySupport
{
    /// <summary>
    /// The struct file the export convert shaders are generated with.
    /// </summary>
    public const string FullStructPath = "../Structs/Structs";
}
