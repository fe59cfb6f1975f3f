/*
 * List helpers: an insert that falls back to Add when index is at or past Count, a lazy
 * back-to-front walk by index, and a replace that returns the old element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CollectionExtensions
{
	static class ListExtensions
	{
		public static void InsertOrAppend<T>(this List<T> l, T v, int index)
		{
			if (index >= l.Count)
				l.Add(v);
			else
				l.Insert(index, v);
		}

		public static IEnumerable<T> AsReversed<T>(this IList<T> s)
		{
			for (int i = 0; i < s.Count; i++)
				yield return s[s.Count - 1 - i];
		}

		public static T ReplaceAt<T>(this List<T> l, int index, T value)
		{
			var old = l[index];
			l[index] = value;
			return old;
		}
	}
}
