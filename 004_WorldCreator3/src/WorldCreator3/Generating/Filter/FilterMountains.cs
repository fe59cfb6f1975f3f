/*
 * Runs the mountains compute shader with count, angle, layer strength and invert settings. Begin
 * fills MountainsData from the properties and Process dispatches it once. Initialize must have
 * created the pipeline beforehand.
 */
using System.Collections.Generic;
using Veldrid;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Pipelines;
using Dispatch;
using SettingsControls;
using Tuning;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Dry, false, false)]
class FilterMountains : FilterBase
{
    private struct MountainsData
    {
        public uint InvertFlag;
        public uint MinCount4;
        public uint MaxCount4;
        public float Strength;
        public float LayerStrength2;
        public float MinAngle5;
        public float MaxAngle;
    }

    private BufferedPipeline<MountainsData> pipeline;

    /// <summary>
    /// Strength of the Layer
    /// </summary>
    [RangeSliderControl(1f, 10f, false, "LayerStrength", PropertyChangedType.FilterChanged)]
    public float LayerStrength { get; set; }

    [RangeSliderControl(0f, 8f, false, "MinCount", PropertyChangedType.FilterChanged)]
    public float MinCount { get; set; }

    [RangeSliderControl(0f, 8f, false, "MaxCount", PropertyChangedType.FilterChanged)]
    public float MaxCount { get; set; }

    [RangeSliderControl(0f, 90f, false, "MinAngle", PropertyChangedType.FilterChanged)]
    public float MinAngle { get; set; }

    [RangeSliderControl(0f, 90f, false, "MaxAngle", PropertyChangedType.FilterChanged)]
    public float MaxAngle { get; set; }

    [MemberNameControl("Invert", PropertyChangedType.Nothing, PropertyChangedType = PropertyChangedType.FilterChanged)]
    public bool Invert { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<MountainsData>("FilterMountains");
        pipeline.BuildPipeline();
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);

        // The 0 to 8 slider values are rounded before the unsigned cast, so 4.4 sends 4 and 4.5 or
        // more sends a higher count.
        pipeline.DataBuffer.Data.MinCount4 = (uint)FloatExtensions.RoundInt(MinCount);
        pipeline.DataBuffer.Data.MaxCount4 = (uint)FloatExtensions.RoundInt(MaxCount);

        // Layer strength and both angles pass through as set, with the angles still in degrees.
        pipeline.DataBuffer.Data.LayerStrength2 = LayerStrength;
        pipeline.DataBuffer.Data.MinAngle5 = MinAngle;
        pipeline.DataBuffer.Data.MaxAngle = MaxAngle;

        // The same percentage product as the other filters, written in another order: LevelStep 60
        // and GeneralStrength 50 give 0.6 * 0.5 = 0.3.
        pipeline.DataBuffer.Data.Strength = LevelStep[data.StepIndex] / 100f * (GeneralStrength / 100f);
        // The bool becomes 1 or 0 as an unsigned value for the shader.
        pipeline.DataBuffer.Data.InvertFlag = (uint)(Invert ? 1 : 0);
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
