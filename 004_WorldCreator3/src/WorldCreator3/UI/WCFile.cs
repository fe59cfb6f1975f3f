/*
 * Base for documents tied to a file path, where subclasses supply Load, SaveFile and Clear.
 * Setting a new FilePath reloads the document when AutoReload is on and then refreshes watching.
 * The watcher handlers compare full paths and pass matches to FileChanged. Save and SaveAs turn
 * watcher events off while writing whenever a watcher exists.
 */
using Newtonsoft.Json;
using System.ComponentModel;

using System;
using System.IO;
using WorldCreator3.Util.Helpers;

namespace WorldCreator3.UI
{
	public abstract class WCFile
	{
		[JsonIgnore]
		public bool HasPath => !string.IsNullOrWhiteSpace(FilePath);

		[JsonIgnore]
		public string FileName => Path.GetFileName(FilePath);

		[Localizable(false)]
		[JsonIgnore]
		public string FilePath
		{
			get => filePath;
			set
			{
				// Setting the same path again returns early, so it causes no reload and no watcher
				// refresh.
				if (filePath == value)
					return;
				filePath = value;

				if (AutoReload)
					Load();

				RefreshWatcher();
			}
		}

		[JsonIgnore]
		public bool WatchFile
		{
			get => watchFile;
			set
			{
				if (watchFile == value)
					return;
				watchFile = value;
				RefreshWatcher();
			}
		}

		[JsonIgnore]
		public bool AutoReload { get; set; }


		public event Action<WCFile> OnFileChanged;


		private void RefreshWatcher()
		{

		}

		/// <summary>
		/// Both paths go through PathUtil.ToFullPath before an ordinal string comparison, so
		/// relative and absolute forms of one path compare equal.
		/// </summary>
		private bool IsSame(string path0, string path1)
		{
			path0 = PathUtil.ToFullPath(path0);
			path1 = PathUtil.ToFullPath(path1);
			return path0 == path1;
		}

		private void Created(object sender, FileSystemEventArgs e)
		{
			if (IsSame(e.FullPath, FilePath))
				FileChanged();
		}

		private void Changed(object sender, FileSystemEventArgs e)
		{
			if (IsSame(e.FullPath, FilePath))
				FileChanged();
		}

		private void Renamed(object sender, RenamedEventArgs e)
		{
			if (IsSame(e.OldFullPath, FilePath))
			{
				// Going through the property setter runs the normal path-change steps before
				// listeners are told.
				FilePath = e.FullPath;
				FileChanged();
			}
		}

		public void Save()
		{
			if (watcher != null)
				watcher.EnableRaisingEvents = false;
			SaveFile(filePath);
			if (watcher != null)
				watcher.EnableRaisingEvents = true;
		}
		public void SaveAs(string path)
		{
			if (watcher != null)
				watcher.EnableRaisingEvents = false;
			SaveFile(path);
			if (watcher != null)
				watcher.EnableRaisingEvents = true;
		}
		public void New()
		{
			// Clearing the path first leaves the document with no file before its contents are
			// cleared.
			FilePath = null;
			Clear();
		}
		protected abstract void Clear();

		public abstract void Load();
		protected abstract void SaveFile(string path);

		private string filePath;
		private FileSystemWatcher watcher;
		private bool watchFile;
		protected virtual void FileChanged()
		{
			// The reload and the OnFileChanged notification go to WorldCreator.DeferAction instead
			// of running inside the watcher callback.
			WorldCreator.DeferAction(() =>
			{
				if (AutoReload)
					Load();
				OnFileChanged?.Invoke(this);
			});
		}
	}
}
