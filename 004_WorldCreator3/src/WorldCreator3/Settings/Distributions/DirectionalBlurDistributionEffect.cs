/*
 * Blurs one result along a direction, using the frame's BlurStrength (0 to 1) and Angle (-180 to
 * 180). The result's color is replaced by the blurred RGB with alpha forced to 1.0.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("directionalblurdistribution")]
public class DirectionalBlurDistributionEffect : DistributionEffect
{
 [RangeSliderControl(0, 1, false, "BlurStrength", PropertyChangedType.Dynamic)]
 public float BlurStrength { get; set; }
 [RangeSliderControl(-180, 180, false, "Angle", PropertyChangedType.Dynamic)]
 public float Angle { get; set; }

 public override bool IsResultProcessor { get; }

 public DirectionalBlurDistributionEffect()
 {
  // A get-only auto-property can only be assigned in a constructor, and this is the only effect
  // shown that sets it to true.
  IsResultProcessor = true;
 }

 public override string GetLogic()
 {
  return @"
";
 }

 public override string GetResultLogic(int resultIndex, int passIndex)
 {
  return $@"
result[{resultIndex}].color = vec4(blur(result[{resultIndex}].color.rgb, frame.{GetFieldName(nameof(BlurStrength))}, frame.{GetFieldName(nameof(Angle))}, {resultIndex}),1.0);
";
 }
}
