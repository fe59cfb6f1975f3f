/*
 * Replaces a result's color with an edge map, which is the fwidth of its RGB scaled by
 * EdgeStrength, with alpha set to 1.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("edgedistribution")]
public class EdgeDistributionEffect : DistributionEffect
{
 [RangeSliderControl(0, 1, false, "EdgeStrength", PropertyChangedType.Dynamic)]
 public float EdgeStrength { get; set; }
 public override bool IsResultProcessor { get; }

 public override string GetLogic()
 {
  return @"
";
 }

 public override string GetResultLogic(int resultIndex, int passIndex)
 {
  var edgeFieldName = GetFieldName(nameof(EdgeStrength));
  // The temporary's name carries the result index, so code emitted for several results in one
  // scope does not declare the same variable twice.
  return $@"
 vec3 edgeDecalResult{resultIndex} = result[{resultIndex}].color.rgb;
 result[{resultIndex}].color = vec4(fwidth(edgeDecalResult{resultIndex}) * {edgeFieldName},1);
";
 }
}
