/*
 * Reshapes the weight d by raising it to the Threshold power and masking it with the red channel
 * of texture 1. The result pass writes the sampled result texture back into the Threshold field.
 */
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Veldrid;
using Annotations;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings.Distributions
{
    [Label("InvertDistributionEffect")]
    public class InvertDistributionEffect : DistributionEffect
    {
        [RangeSliderControl(0, 4, false, "Threshold", PropertyChangedType.Dynamic)]
        public float Threshold { get; set; } = 1;

        public override bool IsResultProcessor { get; } = false;

        public override string GetLogic() {
            // At Threshold 1, d is only masked. At Threshold 2, d is squared, so 0.5 becomes 0.25
            // before the mask is applied.
            return $$"""
                d = tex_sampler_surfaceSampler(tex_texture1, _UV).r *  pow(d, {{GetFieldName("Threshold")}});
                """;
        }

        public override string GetResultLogic(int resultIndex, int passIndex) {
            return $$"""
                {{GetFieldName("Threshold")}} = tex_sampler_surfaceSampler(tex_texture{{resultIndex}}, _UV).r;
                """;
        }
    }
}
