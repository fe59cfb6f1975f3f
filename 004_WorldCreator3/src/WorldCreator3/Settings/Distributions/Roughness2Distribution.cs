/*
 * Measures a positive step in the sampled texture between the current position and a point offset
 * by StepSize, where the offset goes through rotatePointAnglePitch with rotMat. Only rises greater
 * than RoughnessThreshold count, and the excess is scaled by Strength.
 */
using Annotations;
using Tuning;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("roughness2distribution")]
public class Roughness2Distribution : DistributionProperty
{
    [RangeSliderControl(0f, 1f, false, "Strength", PropertyChangedType.Dynamic)]
    public float Strength { get; set; }

    [RangeSliderControl(0f, 1f, false, "StepSize", PropertyChangedType.Dynamic)]
    public float StepSize { get; set; }

    [RangeSliderControl(0f, 1f, false, "RoughnessThreshold", PropertyChangedType.Dynamic)]
    public float RoughnessThreshold { get; set; }

    public override string GetLogic()
    {
        // For example, samples 0.7 at the offset and 0.5 here, threshold 0.1 and Strength 0.5 give
        // 0.5 × 0.1 = 0.05; a fall gives 0.
        return
            $"""
             {GetFieldName("Strength")} * max(textureToSample.SampleLevel(samplerParams, WorldPosition + rotatePointAnglePitch(WorldPosition, vec2({GetFieldName("StepSize")}), rotMat), 0).r - textureToSample.SampleLevel(samplerParams, WorldPosition, 0).r - {GetFieldName("RoughnessThreshold")}, 0.0)
             """;
    }
}
