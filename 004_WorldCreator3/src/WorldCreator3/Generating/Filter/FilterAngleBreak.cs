/*
 * Sets up a GPU pass named "AngleBreak" that works from a start angle, an angle change, and a
 * length with a modifier. Initialize builds the buffered pipeline, Begin fills its data buffer
 * from the slider values for the current step, and Process runs a single dispatch when it is
 * enumerated. The pipeline field is null until Initialize runs, so Begin and Process depend on
 * that call order.
 */
using System.Collections.Generic;
using Dispatch;
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Drift, false, false)]
internal class FilterAngleBreak : FilterBase
{
    private BufferedPipeline<AngleBreakData> pipeline;

    [RangeSliderControl(-180f, 180f, false, "AngleStart", PropertyChangedType.FilterChanged)]
    public float AngleStart { get; set; }

    [RangeSliderControl(-180f, 180f, false, "AngleChange", PropertyChangedType.FilterChanged)]
    public float AngleChange { get; set; }

    [RangeSliderControl(0.5f, 1.5f, false, "LengthModifier", PropertyChangedType.FilterChanged)]
    public float LengthModifier { get; set; }

    [RangeSliderControl(-1f, 1f, false, "DirectionFactor", PropertyChangedType.FilterChanged)]
    public float DirectionFactor { get; set; }

    [RangeSliderControl(0f, 1f, false, "Length", PropertyChangedType.FilterChanged)]
    public float Length { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<AngleBreakData>("AngleBreak");
        pipeline.BuildPipeline(
#pragma warning disable CA1861 // Avoid constant arrays as arguments
            new ResourceLayoutElementDescription[] { }
#pragma warning restore CA1861 // Avoid constant arrays as arguments
        );
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        // The sliders are in degrees while the buffer holds radians, so an AngleStart of 90
        // becomes about 1.5708 and an AngleChange of -180 becomes about -3.1416.
        pipeline.DataBuffer.Data.AngleStartRadians = FloatExtensions.DegreesToRadians(AngleStart);
        pipeline.DataBuffer.Data.AngleChangeRadians = FloatExtensions.DegreesToRadians(AngleChange);
        pipeline.DataBuffer.Data.LengthValue = Length;
        pipeline.DataBuffer.Data.LengthModifierScale = LengthModifier;
        pipeline.DataBuffer.Data.DirectionValue = DirectionFactor;
        // GeneralStrength and the per-step LevelStep entry are each scaled by 0.01, so 100 and 100
        // give a factor of 1. data.StepIndex must be a valid index into LevelStep.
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
    /// The field order sets this struct's sequential memory layout, which decides where each value
    /// sits in the pipeline's data buffer. Reordering the fields moves those offsets.
    /// </summary>
    private struct AngleBreakData
    {
        public float AngleStartRadians;
        public float AngleChangeRadians;
        public float LengthValue;
        public float LengthModifierScale;
        public float StrengthScale;
        public float DirectionValue;
    }
}
