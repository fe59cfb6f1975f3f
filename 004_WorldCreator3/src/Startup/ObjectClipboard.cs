/*
 * Keeps one object as a serialized string: each Copy replaces it through Helper.SerializeWc, and
 * Paste deserializes it as the requested type.
 */
using WorldCreator;
using WorldCreator3.Util;
namespace Startup
{
	internal static class ObjectClipboard
	{
		private static string clipboard;

		public static void Copy<T>(T obj) where T : class
		{
			Startup.ObjectClipboard.clipboard = Helper.SerializeWc(obj);
		}

		public static T Paste<T>() where T : class
		{
			return Helper.DeserializeWc<T>(Startup.ObjectClipboard.clipboard);
		}
	}
}
