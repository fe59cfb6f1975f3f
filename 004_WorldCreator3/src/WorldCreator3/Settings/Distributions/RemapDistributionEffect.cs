/*
 * Linearly rescales a noise result slot so that the lower end of Range maps to 0 and the upper end
 * to 1, emitted as shader code only at the result stage.
 */
using Annotations;
using Controls.Ranges;
using WorldCreator3.Core.Types;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("remapdistributioneffect")]
public class RemapDistributionEffect : DistributionEffect
{
    [RangeControl(0f, 1f, "Range", PropertyChangedType.Dynamic, false)]
    public RangeF Range { get; set; } = new RangeF(0f, 1f);

    public override bool IsResultProcessor => true;

    public override string GetLogic()
    {
        return "";
    }

    public override string GetResultLogic(int resultIndex, int passIndex)
    {
        var range = GetFieldName("Range");

        // With Range (0.2, 0.6), a value of 0.4 becomes 0.5 and 0.1 becomes 0, because max clamps
        // only the bottom; values above 0.6 exceed 1.
        return
            $$"""{ int remapIndex = 2 + {{resultIndex}}; noiseSampleRes[remapIndex] = max((noiseSampleRes[remapIndex] - {{range}}.x) / ({{range}}.y - {{range}}.x), 0.0); }""";
    }
}
