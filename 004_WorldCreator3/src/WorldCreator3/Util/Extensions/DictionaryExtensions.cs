/*
 * Compares two dictionaries entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorldCreator3.Util.Extensions
{
    public static class DictionaryExtensions
    {
        public static bool AreKeyValuesEqual<K, V>(this Dictionary<K, V> left, Dictionary<K, V> right)
        {
            // With equal counts, finding every left key in right proves both key sets match, so
            // right needs no second pass; values are compared with BothNullOrEqual.
            if (left.Count != right.Count)
                return false;

            foreach (KeyValuePair<K, V> pair in left)
                if (!right.TryGetValue(pair.Key, out V value) || !ObjectExtensions.BothNullOrEqual(value, pair.Value))
                    return false;

            return true;
        }
    }
}
