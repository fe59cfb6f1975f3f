/*
 * Lazily maps each item through a converter, which runs only when, and each time, the result is
 * enumerated.
 */
using System.Collections.Generic;

namespace WorldCreator3.Util.Extensions
{
    public static class EnumerableExtension
    {
        public static IEnumerable<K> Convert<T, K>(this IEnumerable<T> enumerable, System.Func<T,K> converter)
        {
            foreach (var item in enumerable)
                yield return converter(item);
        }
    }
}
