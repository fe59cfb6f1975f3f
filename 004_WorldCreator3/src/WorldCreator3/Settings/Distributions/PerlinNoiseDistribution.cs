/*
 * Produces fractal Perlin noise for a distribution as a shader expression. GetLogic splices the
 * property field names into one call to perlinNoise, with the position scaled before sampling and
 * the result scaled by Strength.
 */
using Annotations;
using Tuning;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("perlinnoisedistribution")]
public class PerlinNoiseDistribution : DistributionProperty
{
    [RangeSliderControl(0f, 10f, false, "Strength", PropertyChangedType.Dynamic)]
    public float Strength { get; set; }

    [RangeSliderControl(0f, 1f, false, "Scale", PropertyChangedType.Dynamic)]
    public float Scale { get; set; }

    [RangeSliderControl(1f, 16f, false, "Octaves", PropertyChangedType.Dynamic)]
    public float Octaves { get; set; }

    [RangeSliderControl(1f, 16384f, false, "Seed", PropertyChangedType.Dynamic)]
    public float Seed { get; set; }

    public override string GetLogic()
    {
        var str = GetFieldName("Strength");
        var scale = GetFieldName("Scale");
        var octaves = GetFieldName("Octaves");
        var seed = GetFieldName("Seed");

        // Octaves arrives as a float and is truncated by int() in the shader, so 3.7 runs 3
        // octaves; a Scale near 0 samples almost one point.
        return $"({str} * perlinNoise(WorldPosition * {scale}, int({octaves}), {seed}))";
    }
}
