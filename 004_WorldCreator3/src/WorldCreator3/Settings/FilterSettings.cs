/*
 * Biome settings holding a filter, shown under the Filter category, and an enabled flag that
 * starts true.
 */
using WorldCreator3.Generating;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings;

public class FilterSettings : IBiomeSettings
{
	[Category("Filter")]
	public IFilter Filter { get; set; }


	public bool Enabled {get; set; } = true;
}
