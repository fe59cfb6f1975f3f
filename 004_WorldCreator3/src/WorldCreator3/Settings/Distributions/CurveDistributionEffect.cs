/*
 * Remaps values through curves held in state.appSettings.curves. GetLogic maps the height through
 * the curve at curveIndex, and GetResultLogic applies a curve to a result's color.
 */
using Annotations;
using ChangeablePropertyAttribute;
using WorldCreator3.Core.Types;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("curvedistributioneffect")]
public class CurveDistributionEffect : DistributionEffect
{
 [CurveAttribute("Curve", PropertyChangedType.Dynamic)]
 public Curve Curve { get; set; }
 public override bool IsResultProcessor { get; }
 public override string GetLogic()
 {
  return @"
  curve curve0 = state.appSettings.curves[curveIndex];
  state.height = curve(curve0, state.height);
";
 }

 public override string GetResultLogic(int resultIndex, int passIndex)
 {
  string weightFieldName = GetFieldName(nameof(Curve));
  // The curve index comes from this effect's Curve field, read from dist rather than frame.
  return $@"
  applyCurve(result[{resultIndex}].color, state.appSettings.curves[dist.{weightFieldName}]);
";
 }
}
