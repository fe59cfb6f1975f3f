/*
 * Pairs one filter's settings with its distribution settings. Dispose releases the filter if one
 * is set, and then the root distribution, which must not be null.
 */
using WorldCreator3.Generating;

namespace WorldCreator3.Settings;

public class FilterProperties
{
	public readonly FilterSettings Settings = new FilterSettings();

	public readonly DistributionSettings Distribution = new DistributionSettings();

	public void Dispose()
	{
		Settings.Filter?.Dispose();
		Distribution.RootDistribution.Dispose();
	}
}
