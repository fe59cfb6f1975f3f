namespace WorldCreator3.Util.Platform {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Security;

	public static class OS {
		/// <summary>
		/// UseShellExecute is false by default on .NET 6; without it the URL would be started as an
		/// executable instead of opening in the browser.
		/// </summary>
		public static void OpenLink(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

		public static bool IsValidPath(string path) => TryGetFullPath(path, out string _);

		/// <summary>Gets the full path only if the provided path is valid, without throwing unnecessary exceptions.</summary>
		/// <param name="path">The path to check.</param>
		/// <param name="result">The full path, or an empty string if the path wasn't valid.</param>
		/// <returns><c>true</c> if the path was valid; otherwise, <c>false</c>.</returns>
		public static bool TryGetFullPath(string path, out string result) {
			// Set first so every false return leaves result empty.
			result = string.Empty;
			if (string.IsNullOrWhiteSpace(path))
				return false;

			bool status = false;

			// Only these exceptions mean an invalid path; any other propagates to the caller.
			try {
				result = Path.GetFullPath(path);
				status = true;
			} catch (ArgumentException) {
			} catch (SecurityException) {
			} catch (NotSupportedException) {
			} catch (PathTooLongException) {
			}

			return status;
		}
	}
}
