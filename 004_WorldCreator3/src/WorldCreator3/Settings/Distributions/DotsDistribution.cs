/*
 * Sharpens the height around 0.5 by scaling its distance from 0.5 by Amount, clamping to 0 to 1,
 * then raising the result to Smoothness. For example, height 0.52 with Amount 10 and Smoothness 1
 * gives 0.7.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("dotsdistribution")]
public class DotsDistribution : DistributionProperty
{
 [RangeSliderControl(0, 1f, false, "Smoothness", PropertyChangedType.Dynamic)]
 public float Smoothness { get; set; }
 [RangeSliderControl(1, 512, false, "Amount", PropertyChangedType.Dynamic)]
 public float Amount { get; set; }
 public override string GetLogic()
 {
  var fieldNameAmount = GetFieldName(nameof(Amount));
  var fieldNameSmoothness = GetFieldName(nameof(Smoothness));
  return $@"
      state.height = pow(clamp(0.5 + {fieldNameAmount} * (state.height - 0.5), 0.0, 1.0), {fieldNameSmoothness});
";
 }
}
