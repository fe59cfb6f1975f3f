/*
 * Treats strings as equal when they match ignoring case under the invariant culture, and hashes
 * their invariant lowercase form; a null key cannot be hashed.
 */
using System;
using System.Collections.Generic;
namespace Comparers
{
	internal class CaseInsensitiveEqualityComparer : IEqualityComparer<string>
	{
		public bool Equals(string x, string y)
		{
			return string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		public int GetHashCode(string obj)
		{
			return obj.ToLowerInvariant().GetHashCode();
		}
	}
}
