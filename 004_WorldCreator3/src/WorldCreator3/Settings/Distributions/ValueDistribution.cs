/*
 * Emits a constant distribution value by copying the Value setting into id.
 */
namespace WorldCreator3.Settings.Distributions;

using Annotations;
using Tuning;
using WorldCreator3.Core.Types;

[Label("valuedistribution")]
public class ValueDistribution : DistributionProperty
{
    /// <summary>
    /// Defaults to 1.0. The slider allows 0 to 100, and values above 1 pass into id unscaled.
    /// </summary>
    [RangeSliderControl(0f, 100f, false, "Value", PropertyChangedType.Dynamic)]
    public float Value { get; set; } = 1.0f;

    public override string GetLogic()
    {
        return $"id={GetFieldName("properties")}.Value;\n";
    }
}
