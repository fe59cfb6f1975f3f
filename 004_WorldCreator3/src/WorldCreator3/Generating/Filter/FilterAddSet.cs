/*
 * A filter that either adds a height offset to the heightmap or sets the height to it, in one
 * compute dispatch. Initialize must run first to create the pipeline. Begin then writes the flag,
 * the offset and the strength into the pipeline's buffer, and Process dispatches once.
 */
using Pipelines;
using SettingsControls;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;
/// <summary>
/// Sets or adds a height offset
/// </summary>
[WorldCreator3.Settings.Attributes.Filter(FilterCategory.General, false, false)]
internal class FilterAddSet : FilterBase
{
    [MemberNameControl("Add", PropertyChangedType.FilterChanged)]
    public bool Add { get; set; }
    [RangeSliderControl(-500f, 500f, false, "HeightOffset", PropertyChangedType.FilterChanged)]
    public float HeightOffset { get; set; }
    private BufferedPipeline<AddSetBuffer> pipeline;
    /// <summary>
    /// Initialize the filter
    /// </summary>
    public override void Initialize()
    {
        pipeline = new("Add/Set");
        pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }
    /// <summary>
    /// Begin the filter
    /// </summary>
    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        // The flag is stored as a float, 1 for add and 0 for set, because every field of
        // AddSetBuffer is a float.
        pipeline.DataBuffer.Data.add = Add ? 1 : 0;
        pipeline.DataBuffer.Data.heightOffset = WorldCreator.Generator.ToGeneratorHeight(HeightOffset);
        // Both factors are percentages: GeneralStrength 50 and a step level of 80 give 0.5 × 0.8 =
        // 0.4.
        pipeline.DataBuffer.Data.strength = (GeneralStrength * 0.01f) * (LevelStep[data.StepIndex] * 0.01f);
    }
    /// <summary>
    /// Apply the filter
    /// </summary>
    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData, null);
        yield return 1;
    }

    public override void Rebuild()
    {
        pipeline.Reload();
    }
    public override void CompileAndSave()
    {
        pipeline.SaveCompiledShader();
    }

    private struct AddSetBuffer
    {
        public float add;
        public float heightOffset;
        public float strength;
    }
}
