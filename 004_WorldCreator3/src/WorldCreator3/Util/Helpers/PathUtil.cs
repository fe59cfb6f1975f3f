/*
 * Normalizes a path to an absolute, lowercased form with forward slashes.
 */
using System;

namespace WorldCreator3.Util.Helpers
{
	public static class PathUtil
	{
        public static string ToFullPath(this string path) => System.IO.Path.GetFullPath(path.Replace('\\', '/').Trim()).ToLowerInvariant();
    }
}
