/*
 * Orders strings by invariant-culture comparison ignoring case, so "apple" and "Apple" compare
 * equal.
 */
using System.Collections.Generic;
namespace Ordering
{
	internal class CaseInsensitiveComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			return string.Compare(x, y, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.IgnoreCase);
		}
	}
}
