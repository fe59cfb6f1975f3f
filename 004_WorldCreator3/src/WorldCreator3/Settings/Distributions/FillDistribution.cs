/*
 * Emits one assignment that sets the height to this property's constant Value (0 to 1), followed
 * by a newline.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("filldistribution")]
public class FillDistribution : DistributionProperty
{
 [RangeSliderControl(0f, 1f, false, "Value", PropertyChangedType.Dynamic)]
 public float Value { get; set; }
 public override string GetLogic()
 {
  return "state.height = " + GetFieldName(nameof(Value)) + ";\n";
 }
}
