/*
 * Result-processing effect that remaps height through smoothstep between the Start and End of a
 * user range.
 */
namespace WorldCreator3.Settings.Distributions;

using System;
using Annotations;
using Controls.Ranges;
using WorldCreator3.Core.Types;

[Label("smoothstepdistributioneffect")]
public class SmoothstepDistributionEffect : DistributionEffect
{
    [RangeControl(-2f, 2f, "Range", PropertyChangedType.Nothing, false, PropertyChangedType = PropertyChangedType.Dynamic)]
    public RangeF Range { get; set; }

    public override bool IsResultProcessor { get; } = true;

    public override string GetLogic()
    {
        return "";
    }

    public override string GetResultLogic(int resultIndex, int passIndex)
    {
        string field = GetFieldName("properties");
        // The value is written into id and then copied into the slot chosen by resultIndex. With
        // Range -1..1, a height of 0 gives 0.5.
        return $"id=smoothstep({field}.Range.Start,{field}.Range.End,height);\n" +
            $"result{resultIndex}=id;\n";
    }

}
