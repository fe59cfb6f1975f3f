/*
 * Emits a distortion call for one result and leaves the per-height logic empty. It passes the
 * frame's Distortion amount (0 to 1), scale and octaves (both 0 to 10), the result index and a
 * Seed.
 */
using Annotations;
using Controls.Sections;
using Tuning;

namespace WorldCreator3.Settings.Distributions;

[LabelAttribute("distortiondistribution")]
public class DistortionDistributionEffect : DistributionEffect
{
 [RangeSliderControl(0, 1, false, "Distortion", PropertyChangedType.Dynamic)]
 public float Distortion { get; set; }
 [RangeSliderControl(0, 10, false, "DistortionScale", PropertyChangedType.Dynamic)]
 public float DistortionScale { get; set; }
 [RangeSliderControl(0, 10, false, "DistortionOctaves", PropertyChangedType.Dynamic)]
 public float DistortionOctaves { get; set; }
 /// <summary>
 /// Seed uses a separator control rather than a slider, so no range is declared for it.
 /// </summary>
 [SeparatorControl("Seed", PropertyChangedType.Dynamic)]
 public uint Seed { get; set; }

 public override bool IsResultProcessor { get; }

 public override string GetLogic()
 {
  return @"
";
 }

 public override string GetResultLogic(int resultIndex, int passIndex)
 {
  var DistortionFieldName = GetFieldName(nameof(Distortion));
  var DistortionScaleFieldName = GetFieldName(nameof(DistortionScale));
  var DistortionOctavesFieldName = GetFieldName(nameof(DistortionOctaves));
  var SeedFieldName = GetFieldName(nameof(Seed));
  // The argument order is amount, scale, octaves, result index, seed, so the seed comes after the
  // index.
  return $@"
distortion(frame.{DistortionFieldName}, frame.{DistortionScaleFieldName}, frame.{DistortionOctavesFieldName}, {resultIndex}, frame.{SeedFieldName});
";
 }
}
