/*
 * Emits a denoise call for one result and leaves the per-height logic empty. The call uses the
 * Deviation (0 to 5), Threshold (0 to 2) and Radius (0 to 2) settings.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("denoisedistribution")]
public class DenoiseDistributionEffect : DistributionEffect
{
 [RangeSliderControl(0, 5, false, "Deviation", PropertyChangedType.Dynamic)]
 public float Deviation { get; set; }
 [RangeSliderControl(0, 2, false, "Threshold", PropertyChangedType.Dynamic)]
 public float Threshold { get; set; }
 [RangeSliderControl(0, 2, false, "Radius", PropertyChangedType.Dynamic)]
 public float Radius { get; set; }
 public override bool IsResultProcessor { get; }
 public override string GetLogic()
 {
  return @"
";
 }

 public override string GetResultLogic(int resultIndex, int passIndex)
 {
  var deviationFieldName = GetFieldName(nameof(Deviation));
  var thresholdFieldName = GetFieldName(nameof(Threshold));
  var radiusFieldName = GetFieldName(nameof(Radius));
  // The shader call takes deviation, then radius, then threshold (radius before threshold, unlike
  // the property order), and the result index last.
  return $@"
  denoise({deviationFieldName}, {radiusFieldName}, {thresholdFieldName}, {resultIndex});
";
 }
}
