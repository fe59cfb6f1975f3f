/*
 * Configures an angle-based blur pass on the GPU. Initialize creates a buffered pipeline named
 * "AngleBlur", Begin copies the slider values into its data buffer, and Process dispatches it once
 * over the generator data. Initialize must run before Begin or Process, because both use the
 * pipeline it creates and the field stays null until then.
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

[Filter(FilterCategory.Effect, false, false)]
internal class FilterAngleBlur : FilterBase
{
    private BufferedPipeline<AngleBlurData> pipeline;

    [RangeSliderControl(-180f, 180f, false, "AngleStart", PropertyChangedType.FilterChanged)]
    public float AngleStart { get; set; }

    [RangeSliderControl(-1f, 1f, false, "DirectionFactor", PropertyChangedType.FilterChanged)]
    public float DirectionFactor { get; set; }

    [RangeSliderControl(0f, 1f, false, "Length", PropertyChangedType.FilterChanged)]
    public float Length { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<AngleBlurData>("AngleBlur");
        pipeline.BuildPipeline(
#pragma warning disable CA1861 // Avoid constant arrays as arguments
            new ResourceLayoutElementDescription[] { }
#pragma warning restore CA1861 // Avoid constant arrays as arguments
        );
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        pipeline.DataBuffer.Data.AngleRadians = FloatExtensions.DegreesToRadians(AngleStart);
        pipeline.DataBuffer.Data.LengthValue = Length;
        pipeline.DataBuffer.Data.DirectionValue = DirectionFactor;
        // Both factors are treated as percentages. GeneralStrength 50 and a step level of 80 give
        // 0.5 * 0.8 = 0.4, and data.StepIndex must be a valid index into LevelStep.
        pipeline.DataBuffer.Data.StrengthScale =
            GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
    }

    public override IEnumerable<float> Process()
    {
        // Because Process is an iterator, this dispatch only happens when the caller enumerates
        // the result. generatorData is not set in this class; it comes from the base class, which
        // base.Begin fills first.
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

    private struct AngleBlurData
    {
        /// <summary>
        /// Holds radians, converted from the degree slider, so an AngleStart of 90 is stored as
        /// about 1.5708.
        /// </summary>
        public float AngleRadians;
        public float LengthValue;
        public float StrengthScale;
        public float DirectionValue;
    }
}
