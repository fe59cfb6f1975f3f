/*
 * Drives a GPU pass named "BalloonEffect" from direction, length and smoothness sliders.
 * Initialize builds the buffered pipeline, Begin writes the values plus a step strength into its
 * data buffer, and Process dispatches it once when enumerated. Begin and Process both need
 * Initialize to have run first.
 */
using System.Collections.Generic;
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Effect, false, false)]
internal class FilterBalloon : FilterBase
{
    private BufferedPipeline<BalloonData> pipeline;

    [RangeSliderControl(-1f, 1f, false, "Direction", PropertyChangedType.FilterChanged)]
    public float Direction { get; set; }

    [RangeSliderControl(0f, 20f, false, "Length", PropertyChangedType.FilterChanged)]
    public float Length { get; set; }

    [RangeSliderControl(0f, 1f, false, "Smoothness", PropertyChangedType.FilterChanged)]
    public float Smoothness { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<BalloonData>("BalloonEffect");
        pipeline.BuildPipeline(
#pragma warning disable CA1861 // Avoid constant arrays as arguments
            new ResourceLayoutElementDescription[] { }
#pragma warning restore CA1861 // Avoid constant arrays as arguments
        );
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        // Maps the slider range -1..1 onto 0..1, so -1 gives 0, 0 gives 0.5 and 1 gives 1.
        pipeline.DataBuffer.Data.DirectionValue = Direction * 0.5f + 0.5f;
        pipeline.DataBuffer.Data.LengthValue = Length;
        pipeline.DataBuffer.Data.SmoothnessValue = Smoothness;
        // Both factors are treated as percentages, so a GeneralStrength of 100 with a LevelStep
        // entry of 50 gives 0.5.
        pipeline.DataBuffer.Data.StrengthScale =
            GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
    }

    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData, null);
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

    /// <summary>
    /// The declaration order of these four floats fixes the sequential layout of the pipeline's
    /// data buffer.
    /// </summary>
    private struct BalloonData
    {
        public float DirectionValue;
        public float LengthValue;
        public float SmoothnessValue;
        public float StrengthScale;
    }
}
