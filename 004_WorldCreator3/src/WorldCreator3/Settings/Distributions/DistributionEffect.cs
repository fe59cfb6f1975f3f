/*
 * Serves as the base for effects and adds a Weight slider from 0 to 1 to DistributionProperty.
 */
using Tuning;

namespace WorldCreator3.Settings.Distributions;

public abstract class DistributionEffect : DistributionProperty
{
 [RangeSliderControl(0f, 1f, false, "Weight", PropertyChangedType.Dynamic)]
 public float Weight { get; set; }
}
