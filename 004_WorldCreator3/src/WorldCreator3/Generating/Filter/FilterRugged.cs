/*
 * Applies a single-pass rugged compute filter whose parameters are one combined strength, a length
 * and an angle converted to radians.
 */
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[WorldCreator3.Settings.Attributes.Filter(FilterCategory.Effect, false, false)]
internal class FilterRugged : FilterBase
{
    private BufferedPipeline<RuggedParameters> pipeline;

    [RangeSliderControl(0f, 360f, false, "Angle",
        PropertyChangedType.FilterChanged)]
    public float Angle { get; set; } = 100f; // 0 - 360
    [RangeSliderControl(0f, 100f, false, "Length",
        PropertyChangedType.FilterChanged)]
    public float Length { get; set; } = 5f; // 0 - 100

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<RuggedParameters>("FilterRugged");
        pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        // A product of two fractions, e.g. LevelStep 50 and GeneralStrength 80 give 0.5 × 0.8 =
        // 0.4.
        pipeline.DataBuffer.Data.CombinedStrength = LevelStep[data.StepIndex] / 100f * (GeneralStrength / 100f);
        pipeline.DataBuffer.Data.LengthValue = Length; // 0 - 100
        // Converts degrees to radians, so the default 100 becomes about 1.745.
        pipeline.DataBuffer.Data.AngleRadians = Angle / 180f * MathF.PI; // 0 - 2pi
    }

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
    /// Field order is the struct's memory layout, so AngleRadians sits before LengthValue whatever
    /// order Begin writes them in.
    /// </summary>
    private struct RuggedParameters
    {
        public float CombinedStrength;
        public float AngleRadians;

        public float LengthValue;
    }
}
