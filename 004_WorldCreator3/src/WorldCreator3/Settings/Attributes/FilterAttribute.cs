/*
 * Marks a member with a filter category plus flags to disable it and to disable its preview. All
 * three are read-only fields set once by the constructor.
 */
using WorldCreator3.Generating.Filter;

namespace WorldCreator3.Settings.Attributes
{
    public class FilterAttribute : Attribute
    {
        public readonly bool Disable;
        public readonly bool PreviewDisabled;
        public readonly Generating.Filter.FilterCategory Category;

        public FilterAttribute(Generating.Filter.FilterCategory filterCategory, bool disable = false, bool previewDisabled = false, bool noDistribution = false, bool noCleaning = false, bool ignoreLevel = false, bool applyBiome = false)
        {
            Disable = disable;
            Category = filterCategory;
            PreviewDisabled = previewDisabled;
        }
    }
}
