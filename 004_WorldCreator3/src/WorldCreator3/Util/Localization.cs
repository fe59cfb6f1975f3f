using System.Collections.Generic;
using WorldCreator3.Properties;
using System.ComponentModel;

namespace WorldCreator3.Util
{
    [Localizable(false)]
    public static class Localization
    {
        /// <summary>
        /// Name maps to itself, so Values yields each missing name once.
        /// </summary>
        static readonly Dictionary<string, string> missingStrings;

        public static IEnumerable<string> GetMissingStrings() => missingStrings.Values;

        static Localization()
        {
            missingStrings = new Dictionary<string, string>();
        }

        public static string Get(string name)
        {
            Get(name, out string text);
            return text;
        }

        /// <summary>
        /// Takes the name of a string as input and retrieves the localized
        /// string that is currently active, will hilight all missing strings with #
        /// </summary>
        /// <param name="name">String name</param>
        /// <param name="result"> Localized string </param>
        /// <returns> True if string was found</returns>
        public static bool Get(string name, out string result)
        {
            if (name == null)
            {
                result = null;
                return false;
            }

            string text = Strings.ResourceManager.GetString(name, Strings.Culture);
            bool missing = text == null;

            // Only names with no resource at all are recorded. Empty or whitespace entries are not
            // recorded.
            if (missing && !missingStrings.ContainsKey(name))
                missingStrings.Add(name, name);

            // Missing or blank text shows as #name#, so gaps stand out in the UI. Only a missing
            // resource returns false.
            result = string.IsNullOrWhiteSpace(text) ? "#" + name + "#" : text;
            return missing == false;
        }
    }
}
