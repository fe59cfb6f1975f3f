/*
 * Nudges where the distribution is evaluated by an amount set by a noise result, producing shader
 * code only when results are processed: GetLogic adds nothing, and GetResultLogic emits one
 * statement that stores the outcome in _noiseOffsetResult.
 */
using Annotations;
using Tuning;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("noiseoffsetdistribution")]
public class NoiseOffsetDistributionEffect : DistributionEffect
{
    [RangeSliderControl(0f, 1f, false, "NoiseStrength", PropertyChangedType.Dynamic)]
    public float NoiseStrength { get; set; }

    public override bool IsResultProcessor => true;

    public override string GetLogic()
    {
        return "";
    }

    /// <summary>
    /// The red channel of slot 2 + resultIndex scales the offset on both axes; for example,
    /// NoiseStrength 0.5 and r 0.4 shift WorldPosition by (0.2, 0.2).
    /// </summary>
    public override string GetResultLogic(int resultIndex, int passIndex)
    {
        var name = GetFieldName("NoiseStrength");

        return
            $"""
             _noiseOffsetResult = _DistributionCode(WorldPosition + vec2({name}) * noiseSampleRes[2 + {resultIndex}].r, r1, r2, p1, p2, WorldPosition, vec4(1.0));
             """;
    }
}
