/*
 * Defines a two-pass result effect that adds no code to the main shader logic. GetResultLogic is
 * asked for each pass. Pass 1 turns the red channel of the texture after the result into a depth,
 * eases a terraced height by that depth, and writes it into the result image. Every other pass
 * index only assigns a depth-weighted sample to the FlowCutoff shader field.
 */
using System.Globalization;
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
    [Label("flowdistributioneffect")]
    public class FlowDistributionEffect : DistributionEffect
    {
        [RangeSliderControl(0, 100, false, "Iterations", PropertyChangedType.Dynamic)]
        public float Iterations { get; set; } = 30;

        [UIIgnore]
        [RangeSliderControl(0, 1, false, "Viscosity", PropertyChangedType.Dynamic)]
        public float Viscosity { get; set; } = 0.5f;

        [UIIgnore]
        [RangeSliderControl(0, 30, false, "Evaporation", PropertyChangedType.Dynamic)]
        public float Evaporation { get; set; } = 1;

        [RangeSliderControl(0, 1, false, "VelocityThreshold", PropertyChangedType.Dynamic)]
        public float VelocityThreshold { get; set; } = 0.5f;

        [RangeSliderControl(0, 1, false, "RainStrength", PropertyChangedType.Dynamic)]
        public float RainStrength { get; set; } = 0.5f;

        [RangeSliderControl(0, 1, false, "Smoothness", PropertyChangedType.Dynamic)]
        public float Smoothness { get; set; } = 0.4f;

        [UIIgnore]
        [RangeSliderControl(0, 1, false, "WaterFactor", PropertyChangedType.Dynamic)]
        public float WaterFactor { get; set; } = 0.5f;

        [UIIgnore]
        [RangeSliderControl(0, 1, false, "WaterSmoothness", PropertyChangedType.Dynamic)]
        public float WaterSmoothness { get; set; } = 0.5f;

        [RangeSliderControl(0, 1, false, "FlowCutoff", PropertyChangedType.Dynamic)]
        public float FlowCutoff { get; set; } = 0.25f;

        [RangeSliderControl(0, 1, false, "FlowSmoothness", PropertyChangedType.Dynamic)]
        public float FlowSmoothness { get; set; } = 0.25f;

        public override bool IsResultProcessor { get; } = false;

        /// <summary>
        /// The two passes pair with GetResultLogic, which special-cases passIndex 1 and gives any
        /// other index the FlowCutoff assignment.
        /// </summary>
        public override int PassCount { get; } = 2;

        /// <summary>
        /// Returning an empty string leaves the main pass untouched, so all output comes from
        /// GetResultLogic.
        /// </summary>
        public override string GetLogic() {
            return "";
        }

        /// <summary>
        /// resultIndex picks both the image that is written and the textures that are sampled. Pass
        /// 1 reads texture resultIndex+1, and the other pass reads texture resultIndex.
        /// </summary>
        public override string GetResultLogic(int resultIndex, int passIndex) {
            // Depth is the red sample times 0.01 minus 0.0002, so a sample of 100 gives 0.9998,
            // and sm then rises from 0 at depth 0.2 to 1 at depth 1.5. For the terraces, height
            // 2.8 has ceil 3 and an offset of 0.3 from 2.5, which smoothstep turns into 0.216, so
            // blocks is 2.716. int(2.716) is 2, which is even, so blocks becomes 2.716*sm+0.5.
            if (passIndex == 1)
                return $$"""
                const float up = 0.01;
                const float down = 0.0002;
                float depth = tex_sampler_surfaceSampler(tex_texture{{resultIndex + 1}}, _UV).r * up - down;
                float sm = smoothstep(0.2, 1.5, depth);
                float height = f * {{WorldCreator.Properties.TerrainBase.GetHeightScale().ToString(CultureInfo.InvariantCulture)}};
                float blockHeight = ceil(height);
                float blocks = smoothstep(0, 1, height - (blockHeight-0.5f)) + blockHeight-0.5f;
                if(int(blocks) % 2==0)
                    blocks = blocks * sm + 0.5;
                else
                    blocks = blocks * sm - 0.5;
                imageStore(image{{resultIndex}}, int2(x, y), float4(blocks, blocks, blocks, 1));
            """;
            // This snippet declares no depth, so it compiles only where a depth variable is
            // already in scope. The depth is clamped to 0–10 before it weights the sample.
            return $$"""
                {{GetFieldName("FlowCutoff")}} = clamp(depth, 0, 10) * tex_sampler_surfaceSampler(tex_texture{{resultIndex}}, _UV).r;
                """;
        }
    }
}
