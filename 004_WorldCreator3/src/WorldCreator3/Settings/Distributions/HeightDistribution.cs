/*
 * Blends the shader height s toward a target height taken from HeightRange, weighted by d and by
 * the red channel of the group's texture.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Veldrid;
using Annotations;
using Controls.SmoothRanges;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings.Distributions
{
    [Label("heightdistribution")]
    public class HeightDistribution : DistributionProperty
    {
        [SmoothRangeControl(-300, 500, 0, 200, "HeightRange", PropertyChangedType.Dynamic)]
        public SmoothRangeF HeightRange { get; set; } = new(22.89f, 50.73f);

        public override string GetLogic() {
            // The GroupIndex and Index suffix keeps the declared variable unique when several
            // distributions emit code into one shader.
            string h = $"heightScale{GroupIndex}_{Index}";
            // Only the y term is multiplied by the height scale. With the defaults and f=0.5, the
            // target is 22.89 plus 12.68 times the scale.
            return $$"""
                    float {{h}} = {{GetFieldName("HeightRange")}}.x + (f * f * {{GetFieldName("HeightRange")}}.y) * {{WorldCreator.Properties.TerrainBase.GetHeightScale().ToString(CultureInfo.InvariantCulture)}};
                    //d = max(min(d, 1), 0);
                    s = s + ({{h}} * d - s) * d * tex_sampler_surfaceSampler(tex_texture{{GroupIndex}}, _UV).r;
                    //s = s + ({{h}} - s) * d;

                """;
        }
    }
}
