/*
 * Applies a single-pass roughness compute filter. Begin copies Length, Strength and Threshold into
 * RoughnessParameters along with two percentage factors, and Process dispatches the
 * FilterRoughness shader once.
 */
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[WorldCreator3.Settings.Attributes.Filter(FilterCategory.Dry, false, false)]
internal class FilterRoughness : FilterBase
{
    private BufferedPipeline<RoughnessParameters> pipeline;

    [RangeSliderControl(0f, 10f, false, "Length",
        PropertyChangedType.FilterChanged)]
    public float Length { get; set; } = 1.25f;
    [RangeSliderControl(0f, 1f, false, "Strength",
        PropertyChangedType.FilterChanged)]
    public float Strength { get; set; } = 1f;
    [RangeSliderControl(0f, 1f, false, "Threshold",
        PropertyChangedType.FilterChanged)]
    public float Threshold { get; set; } = 0.5f;

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<RoughnessParameters>("FilterRoughness");
        pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        pipeline.DataBuffer.Data.LengthValue = Length; // 0 - 10
        pipeline.DataBuffer.Data.StrengthValue = Strength; // 0 - 1
        pipeline.DataBuffer.Data.ThresholdValue = Threshold; // 0 - 1
        // Both percentages become fractions, e.g. LevelStep 50 gives 0.5 and GeneralStrength 100
        // gives 1. They are passed separately rather than multiplied.
        pipeline.DataBuffer.Data.LevelStepFactor = LevelStep[data.StepIndex] / 100f;
        pipeline.DataBuffer.Data.GeneralStrengthFactor = GeneralStrength / 100f;
    }

    /// <summary>
    /// Yields 1f once, so the whole filter counts as one progress step.
    /// </summary>
    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData, null);
        yield return 1f;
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
    /// Field order is the struct's memory layout, so reordering it changes the bytes that
    /// DataBuffer holds.
    /// </summary>
    private struct RoughnessParameters
    {
        public float GeneralStrengthFactor;
        
        public float LevelStepFactor;

        public float LengthValue;
        public float StrengthValue;
        public float ThresholdValue;
    }
}
