/*
 * Runs the inflate compute shader, which takes a displacement length and a combined strength.
 * Begin fills InflateData and Process dispatches it once; Initialize must run first.
 */
using System.Collections.Generic;
using Veldrid;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Pipelines;
using Tuning;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Effect, false, false)]
class FilterInflate : FilterBase
{
    private struct InflateData
    {
        public float Length4;
        public float Strength;
    }

    private BufferedPipeline<InflateData> pipeline;

    /// <summary>
    /// Length of the displacement
    /// </summary>
    [RangeSliderControl(1f, 100f, false, "Length", PropertyChangedType.FilterChanged)]
    public float Length { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<InflateData>("FilterInflate");
        pipeline.BuildPipeline();
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);

        pipeline.DataBuffer.Data.Length4 = Length;
        // Both percentages become fractions: GeneralStrength 100 and LevelStep 50 give 1 * 0.5 =
        // 0.5.
        pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
    }

    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData);
        yield return 1;
    }

    public override void Rebuild()
    {
        base.Rebuild();
    }

    public override void CompileAndSave()
    {
        pipeline.SaveCompiledShader();
    }
}
