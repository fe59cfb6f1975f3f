/*
 * Emits generated code that turns a slope range in degrees into one factor, stored in id.
 */
namespace WorldCreator3.Settings.Distributions;

using System;
using System.Numerics;
using Annotations;
using Controls.SmoothRanges;
using WorldCreator3.Core.Types;

[Label("slopedistribution")]
public class SlopeDistribution : DistributionProperty
{
    [SmoothRangeControl(0f, 90f, 0f, 90f, "SlopeRange", PropertyChangedType.Dynamic)]
    public SmoothRangeF SlopeRange { get; set; }



    public override string GetLogic()
    {
        var field = GetFieldName("properties");

        // The value left in id is cos(Start)-cos(End), with degrees scaled by DEG2RAD. A zero or
        // negative result becomes 0.0001, and the result is clamped to 0..1. For example, Start 30
        // and End 60 give about 0.866-0.5=0.366.
        return $"id=1-MathF.Cos({field}.SlopeRange.Start*DEG2RAD)+MathF.Cos({field}.SlopeRange.Fade*DEG2RAD);\n" +
            $"id=MathF.Cos({field}.SlopeRange.Start*DEG2RAD)-MathF.Cos({field}.SlopeRange.End*DEG2RAD);\n" +
            $"id=id==0?0.0001f:id;\n" +
            $"id=id>0?id:0.0001f;\n" +
            $"id=clamp(id,0,1);\n";
    }
}
