/*
 * Generates shader code for a flow effect on one noise result slot: at the result stage it calls
 * simpleFlow with the position, Strength, Direction, Mode and slot 2 + resultIndex, and GetLogic
 * adds nothing.
 */
using Annotations;
using Tuning;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Distributions;

[Label("simpleflowdistribution")]
public class SimpleFlowDistributionEffect : DistributionEffect
{
    [RangeSliderControl(0f, 1f, false, "Strength", PropertyChangedType.Dynamic)]
    public float Strength { get; set; }

    /// <summary>
    /// Direction is the only signed setting here, ranging from -1 to 1.
    /// </summary>
    [RangeSliderControl(-1f, 1f, false, "Direction", PropertyChangedType.Dynamic)]
    public float Direction { get; set; }

    [RangeSliderControl(0f, 2.9f, false, "Mode", PropertyChangedType.Dynamic)]
    public float Mode { get; set; }

    public override bool IsResultProcessor => true;

    public override string GetLogic()
    {
        return "";
    }

    public override string GetResultLogic(int resultIndex, int passIndex)
    {
        var dirName = GetFieldName("Direction");
        var strName = GetFieldName("Strength");
        var modeName = GetFieldName("Mode");
        // The statement writes nothing itself, so any change to the slot comes from simpleFlow.
        return
            $"""simpleFlow(WorldPosition, {strName}, {dirName}, {modeName}, noiseSampleRes[2 + {resultIndex}]);""";
    }
}
