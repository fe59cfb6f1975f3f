/*
 * Supplies shader code for a contrast effect. Its per-height logic is empty. Its result logic
 * passes one result's color and the frame's Contrast field (slider 0 to 5) to a contrast call.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("contrastdistribution")]
public class ContrastDistributionEffect : DistributionEffect
{
 [RangeSliderControl(0, 5, false, "Contrast", PropertyChangedType.Dynamic)]
 public float Contrast { get; set; }

 public override bool IsResultProcessor { get; }
 public override string GetLogic()
 {
  return @"
";
 }

 public override string GetResultLogic(int resultIndex, int passIndex)
 {
  return $@"
 contrast(result[{resultIndex}].color, frame.{GetFieldName(nameof(Contrast))});
";
 }
}
