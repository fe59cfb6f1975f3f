/*
 * Measures roughness as the rise in the sampled texture's red channel from WorldPosition to a
 * point StepSize further along both axes. Only rises above RoughnessThreshold count, and the
 * excess is scaled by Strength.
 */
using Annotations;
using Tuning;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("roughnessdistribution")]
public class RoughnessDistribution : DistributionProperty
{
    [RangeSliderControl(0f, 1f, false, "Strength", PropertyChangedType.Dynamic)]
    public float Strength { get; set; }

    [RangeSliderControl(0f, 1f, false, "StepSize", PropertyChangedType.Dynamic)]
    public float StepSize { get; set; }

    [RangeSliderControl(0f, 1f, false, "RoughnessThreshold", PropertyChangedType.Dynamic)]
    public float RoughnessThreshold { get; set; }

    public override string GetLogic()
    {
        // The offset is fixed in the positive diagonal direction, so slopes that fall that way
        // yield 0; for example, a rise of 0.3 with threshold 0.1 gives Strength × 0.2.
        return
            $"""
             {GetFieldName("Strength")} * max(textureToSample.SampleLevel(samplerParams, WorldPosition + vec2({GetFieldName("StepSize")}), 0).r - textureToSample.SampleLevel(samplerParams, WorldPosition, 0).r - {GetFieldName("RoughnessThreshold")}, 0.0)
             """;
    }
}
