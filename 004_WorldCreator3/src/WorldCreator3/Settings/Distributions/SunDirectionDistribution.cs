/*
 * Scores each point by how squarely its normal faces the sky light direction, scaled by a random
 * factor drawn from the Smoothness range with seedRnd.
 */
namespace WorldCreator3.Settings.Distributions;

using System.Numerics;
using Annotations;
using Controls.Ranges;
using WorldCreator3.Core.Types;

[Label("sundirectiondistribution")]
public class SunDirectionDistribution : DistributionProperty
{
    [RangeControl(0f, 1f, "Smoothness", PropertyChangedType.Dynamic, false)]
    public RangeF Smoothness { get; set; }

    public override string GetLogic()
    {
        string field = GetFieldName("properties");
        // saturate keeps the result in 0..1, so normals turned away from the light give 0.
        return "id=saturate(dot(normalize(normals),global_SkyLightDirection.xyz)*" +
            field + ".Smoothness.GetRandom(seedRnd));\n";
    }
}
