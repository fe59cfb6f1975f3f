/*
 * Generates shader code that replaces the height with the value returned by a curvature call. The
 * call takes the Strength, Type, Steps and Radius fields.
 */
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("curvaturedistribution")]
public class CurvatureDistribution : DistributionProperty
{
 [RangeSliderControl(0, 100, false, "Strength", PropertyChangedType.Dynamic)]
 public float Strength { get; set; }
 [RangeSliderControl(1, 30, false, "Steps", PropertyChangedType.Dynamic)]
 public float Steps { get; set; }
 [RangeSliderControl(0, 100, false, "Radius", PropertyChangedType.Dynamic)]
 public float Radius { get; set; }
 [RangeSliderControl(0, 1, false, "Type", PropertyChangedType.Dynamic)]
 public float Type { get; set; }

 public enum CavityType
 {
  Concave,
  Convex
 }

 public override string GetLogic()
 {
  // The arguments go Strength, Type, Steps, Radius, which is not the declaration order, so this
  // order has to match the shader's curvature signature.
  return
@$"
state.height = curvature({GetFieldName(nameof(Strength))}, {GetFieldName(nameof(Type))}, {GetFieldName(nameof(Steps))}, {GetFieldName(nameof(Radius))});
";
 }
}
