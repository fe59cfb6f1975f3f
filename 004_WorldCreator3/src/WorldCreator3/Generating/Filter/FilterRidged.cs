/*
 * Applies a single-pass ridged compute filter. Begin writes the sliders, the step's level value
 * and the general strength into RidgedParameters, and Process dispatches the FilterRidged shader
 * once over generatorData.
 */
using Dispatch;
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[WorldCreator3.Settings.Attributes.Filter(FilterCategory.Ridged, false, false)]
internal class FilterRidged : FilterBase
{
    private BufferedPipeline<RidgedParameters> pipeline;

    [RangeSliderControl(0f, 200f, false, "RidgeStrength",
        PropertyChangedType.FilterChanged)]
    public float RidgeStrength { get; set; } = 30f;
    [RangeSliderControl(0f, 8f, false, "MinCount",
        PropertyChangedType.FilterChanged)]
    public float MinCount { get; set; } = 3f;
    [RangeSliderControl(0f, 8f, false, "MaxCount",
        PropertyChangedType.FilterChanged)]
    public float MaxCount { get; set; } = 8f;
    [RangeSliderControl(0f, 90f, false, "MinAngle",
        PropertyChangedType.FilterChanged)]
    public float MinAngle { get; set; } = 45f;
    [RangeSliderControl(0f, 90f, false, "MaxAngle",
        PropertyChangedType.FilterChanged)]
    public float MaxAngle { get; set; } = 90f;

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<RidgedParameters>("FilterRidged");
        // No extra resources are bound for this pass, unlike the min-max texture that FilterPeak
        // binds.
        pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);

        // The counts are held as floats for the sliders and converted to uint here through
        // FloatExtensions.RoundInt.
        pipeline.DataBuffer.Data.MinCountValue = (uint)FloatExtensions.RoundInt(MinCount);
        pipeline.DataBuffer.Data.MaxCountValue = (uint)FloatExtensions.RoundInt(MaxCount);
        pipeline.DataBuffer.Data.RidgeStrengthValue = RidgeStrength;
        pipeline.DataBuffer.Data.MinAngleValue = MinAngle;
        pipeline.DataBuffer.Data.MaxAngleValue = MaxAngle;
        
        pipeline.DataBuffer.Data.Reserved = 0;
        
        // LevelStep is passed raw, while GeneralStrength is scaled to a fraction, so 100 becomes
        // 1.
        pipeline.DataBuffer.Data.LevelStepValue = LevelStep[data.StepIndex];
        pipeline.DataBuffer.Data.GeneralStrengthFactor = GeneralStrength / 100f;
    }

    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData, null);
        yield return 1f;
    }

    /// <summary>
    /// Unlike the other filters here, Rebuild reloads the pipeline rather than calling the base
    /// implementation.
    /// </summary>
    public override void Rebuild()
    {
        pipeline.Reload();
    }

    public override void CompileAndSave()
    {
        pipeline.SaveCompiledShader();
    }

    /// <summary>
    /// Sequential layout keeps this declaration order, so reordering or removing fields, including
    /// Reserved, changes the bytes that DataBuffer holds.
    /// </summary>
    private struct RidgedParameters
    {
        public uint Reserved;

        public uint MinCountValue;
        public uint MaxCountValue;
        
        public float LevelStepValue;
        public float GeneralStrengthFactor;
        
        public float RidgeStrengthValue;
        public float MinAngleValue;
        public float MaxAngleValue;
    }
}
