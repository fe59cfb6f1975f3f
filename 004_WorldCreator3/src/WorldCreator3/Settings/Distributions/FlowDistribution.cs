/*
 * Runs a GPU flow simulation and feeds its result texture into the generated shader. Update copies
 * the sliders into the shared FlowPipeline, calls Begin, passes on each value that Process yields,
 * and then calls End. Because Update is an iterator, none of this runs until the caller enumerates
 * it, and End runs only once Process has been enumerated to its end. Update and GetTextures both
 * reread the generator's temporary texture into the field. GetLogic samples that texture to
 * reshape s.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Veldrid;
using Annotations;
using SeedContracts;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Generating;

namespace WorldCreator3.Settings.Distributions
{
    [Label("flowdistribution")]
    public class FlowDistribution : DistributionProperty, IDistributionData
    {
        private Texture texture;

        [RangeSliderControl(0, 2, false, "Value", PropertyChangedType.Dynamic)]
        public float Value { get; set; } = 0;

        [RangeSliderControl(0, 1000, false, "Iterations", PropertyChangedType.Dynamic)]
        public int Iterations { get; set; } = 200;

        [RangeSliderControl(0, 2, false, "RainStrength", PropertyChangedType.Dynamic)]
        public float RainStrength { get; set; } = 0.5f;

        [RangeSliderControl(0, 1, false, "Evaporation", PropertyChangedType.Dynamic)]
        public float Evaporation { get; set; } = 0.05f;

        [RangeSliderControl(0, 1, false, "Delta", PropertyChangedType.Dynamic)]
        public float Delta { get; set; } = 0.1f;

        [RangeSliderControl(0, 1, false, "Dampening", PropertyChangedType.Dynamic)]
        public float Dampening { get; set; } = 0.1f;

        [RangeSliderControl(0, 2, false, "Softness", PropertyChangedType.Dynamic)]
        public float Softness { get; set; } = 0.5f;

        /// <summary>
        /// The time estimate grows linearly with Iterations: the default 200 counts as 200 times
        /// the base cost, and 0 counts as zero.
        /// </summary>
        protected override int GeneratorTimeTicks1024 => base.GeneratorTimeTicks1024 * Iterations;

        void UpdateTexture()
        {
            // The null-forgiving operator only silences the compiler warning, so whatever
            // TextureTmp holds, including null, is stored here.
            texture = WorldCreator.Generator.GeneratorData.TextureTmp!;
        }

        public override IEnumerable<float> Update(CommandList cl, uint width, uint height)
        {
            UpdateTexture();

            var pipe = WorldCreator.Generator.FlowPipeline;
            pipe.Iterations = Iterations;
            pipe.RainStrength = RainStrength;
            pipe.Evaporation = Evaporation;
            // Softness is inverted to get depth: the default 0.5 gives a Deepness of 1.5, and the
            // slider range 0–2 maps onto 2–0.
            pipe.Deepness = 2-Softness;
            pipe.Dampening = Dampening;
            // Delta is scaled down before it reaches the pipeline, so the default 0.1 arrives as
            // 0.055.
            pipe.Delta = Delta * 0.55f;
            pipe.Begin(texture, width, height);
            foreach(var p in pipe.Process())
            {
                yield return p;
            }
            pipe.End();
        }

        public IEnumerable<Texture?> GetTextures()
        {
            UpdateTexture();
            yield return texture;
        }

        public int TextureCount => 1;

        public override string GetLogic()
        {
            int tex = GetTextureIndex(0, 1);
            var activity = GetFieldName("Value");

            // Divides s by s raised to the sampled value times Value. At Value 0 the exponent is
            // 0, pow gives 1 and s is unchanged; at Value 1 with a sample of 1, any nonzero s
            // becomes 1.
            return $$"""
                s /= pow(s, tex{{tex}}.Sample(surfaceSampler, _UV) * {{activity}});
                """;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
