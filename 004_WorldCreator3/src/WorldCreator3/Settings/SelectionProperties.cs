/*
 * Holds one IBiomeSettings value, tagged with a Category attribute.
 */
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings;

public class SelectionProperties
{
    [Category("BiomeProperties", "BiomeSettings", true, 0)]
    public IBiomeSettings BiomeProperties { get; set; }
}
