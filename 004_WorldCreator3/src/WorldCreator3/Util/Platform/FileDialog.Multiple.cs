using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using WorldCreator3.Properties;

namespace WorldCreator3.Util.Platform {
	public static partial class FileDialog {
		// SHBrowseForFolder: only file system folders, the resizable dialog; the message that
		// selects the starting folder once the dialog is up.
		private const long ReturnOnlyFileSystemDirectories = 0x1, NewDialogStyle = 0x40;
		private const uint BrowseInitialized = 1, SetSelection = 0x467;

		/// <summary>
		/// Lets the user pick a folder, starting in path; the chosen folder is written back to
		/// path. On cancel selected is empty and path is left as passed in.
		/// </summary>
		public static bool SelectFolder(ref string path, out string selected) {
			string start = path;
			SelectFolderInfo info = default;
			info.hwndOwner = WorldCreator.Window.Handle;
			info.lpszTitle = Strings.Dialog_SelectFolder;
			info.ulFlags = ReturnOnlyFileSystemDirectories | NewDialogStyle;
			info.lpfn = (hwnd, message, lParam, data) => {
				if (message == BrowseInitialized && !string.IsNullOrEmpty(start))
					Interop.NativeMethods.SendStringMessage(hwnd, SetSelection, 1, new StringBuilder(start));
				return 0;
			};
			nint list = SHBrowseForFolder(ref info);
			// The shell writes the path into this buffer.
			string buffer = new string('\0', 260);
			bool chosen = list != 0 && SHGetPathFromIDList(list, buffer);
			Marshal.FreeCoTaskMem(list);
			WorldCreator.Input.ClearInput();
			selected = chosen ? buffer.TrimEnd('\0') : "";
			if (chosen) path = selected;
			return chosen;
		}

		/// <summary>
		/// Lets the user pick several files, starting in path; the folder of the files is written
		/// back to path. On cancel selected is empty and path is left as passed in.
		/// </summary>
		public static unsafe bool OpenFiles(ref string path, out string[] selected, params Filter[] filter) {
			OpenFileNameAnsi ofn = default;
			ofn.Owner = WorldCreator.Window.Handle;
			ofn.StructSize = Marshal.SizeOf(ofn);
			ofn.Filter2 = getFilterString(filter);
			char[] buffer = new char[8192];
			fixed (char* file = buffer) {
				ofn.File = file;
				ofn.MaxFile = buffer.Length;
				ofn.InitialDir = path;
				ofn.Title = Strings.Dialog_OpenFile;
				ofn.Flags = DialogFlag.AllowMultiSelect | DialogFlag.Explorer | DialogFlag.FileMustExist | DialogFlag.NoChangeDir;
				bool chosen = GetOpenFileName(ref ofn);
				WorldCreator.Input.ClearInput();
				if (!chosen) {
					selected = new string[0];
					return false;
				}
			}

			// One file comes back as its full path; several as the folder followed by the names,
			// each ended by a null, the list by a second one.
			var parts = new List<string>(new string(buffer).Split('\0', System.StringSplitOptions.RemoveEmptyEntries));
			string folder = parts.Count == 1 ? Path.GetDirectoryName(parts[0]) : parts[0];
			selected = parts.Count == 1 ? parts.ToArray() : parts.GetRange(1, parts.Count - 1).ConvertAll(name => Path.Combine(folder, name)).ToArray();
			path = folder;
			return true;
		}
	}
}
