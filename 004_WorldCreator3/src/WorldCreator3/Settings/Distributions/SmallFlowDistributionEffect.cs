/*
 * Result-processing effect whose generated code fills a result slot with the output of smallFlow,
 * which is fed the terrain-space position, the Direction setting, the preRotation field and
 * TerrainSize.
 */
namespace WorldCreator3.Settings.Distributions;

using Annotations;
using Tuning;
using WorldCreator3.Core.Types;

[Label("smallflowdistribution")]
public class SmallFlowDistributionEffect : DistributionEffect
{
    [RangeSliderControl(0, 1.0f, false, "Strength", PropertyChangedType.Dynamic)]
    public float Strength { get; set; }

    [RangeSliderControl(-1, 1.0f, false, "Direction", PropertyChangedType.Dynamic)]
    public float Direction { get; set; }

    public override bool IsResultProcessor { get; } = true;

    public override string GetLogic()
    {
        return "";
    }

    /// <summary>
    /// Only this method emits code, since GetLogic returns an empty string. resultIndex picks the
    /// slot to write, so index 2 yields result2=id.
    /// </summary>
    public override string GetResultLogic(int resultIndex, int passIndex)
    {
        string field = GetFieldName("properties");
        string preRotation = GetFieldName("preRotation");
        return $"id=smallFlow(TerrainStartWS+pos,{field}.Direction,{preRotation},TerrainSize);\n" +
            $"result{resultIndex}=id;\n";
    }
}
