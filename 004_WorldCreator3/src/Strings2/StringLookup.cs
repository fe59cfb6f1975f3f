// Stand-in for the obfuscator's string table, which the first commit does not hold. It decodes
// nothing: each id gives a neutral placeholder made from the number, so a name or path built from
// it is a placeholder too, and a resource key built from it finds no entry.
using System.Globalization;

namespace Strings2
{
    internal static class StringLookup
    {
        public static string Decode2(int id)
        {
            return "str" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
