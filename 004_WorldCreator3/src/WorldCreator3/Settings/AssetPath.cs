/*
 * Identifies an asset by a path and a resource flag, compares assets by those two values, and
 * copies non-resource assets to a destination file.
 */
using System;

namespace WorldCreator3.Settings
{
	public class AssetPath : IEquatable<AssetPath>
	{
		public string Path { get; }
		public bool IsResource { get; }
		public RawImportSettings RawImportSettings { get; }


		public AssetPath(string p, bool isResource = false, RawImportSettings rawImportSettings = null)
		{
			Path = p;
			IsResource = isResource;
			this.RawImportSettings = rawImportSettings;
		}

        /// <summary>
        /// Equality ignores RawImportSettings, so two paths that differ only in import settings
        /// count as equal.
        /// </summary>
        public bool Equals(AssetPath other)
        {
			return other != null && Path == other.Path && IsResource == other.IsResource;
        }

        public override bool Equals(object obj)
        {
			var p = obj as AssetPath;
			if (p == null) { return false; }
			return Equals(p);
        }

        public override int GetHashCode()
        {
			if (Path == null) { return 0; }
			return Path.GetHashCode() ^ IsResource.GetHashCode();
        }

        public bool Copy(string destination)
        {
			// Resource assets are never copied and return false without logging.
			if (IsResource) { return false; }
			try
			{
				// The two-argument File.Copy does not overwrite, so an existing destination throws
				// and ends up as a logged false.
				System.IO.File.Copy(Path, destination);
			}
			catch (Exception e)
			{
                WorldCreator3.Util.Logger.Log("This happened with Dragony Dragons Island Big", e, WorldCreator3.Util.LogType.Error);
				return false;
			}
			return true;
		}
	}
}
