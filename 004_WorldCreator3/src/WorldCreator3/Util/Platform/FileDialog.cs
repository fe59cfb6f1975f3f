/*
 * Wraps the Win32 common open and save file dialogs, owned by the main window. OpenFile and
 * SaveFile both fill an OpenFileName structure: getFilterString turns the Filter list into the
 * dialog's filter text, fixed-size character buffers receive the chosen path, and the ref path
 * argument gives the starting folder. On success the trimmed chosen path is returned and path
 * becomes its folder, so the next call starts there. On cancel the outputs are empty. Both
 * outcomes call WorldCreator.Input.ClearInput before returning.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Strings2;
using WorldCreator3.Properties;
using WorldCreator3.Util.Extensions;




namespace WorldCreator3.Util.Platform {
	public static partial class FileDialog {

		/// <summary>
		/// Both GetOpenFileName overloads bind the same export. CharSet.Auto selects the
		/// wide-character version on current Windows.
		/// </summary>
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[DllImport("Comdlg32.dll", EntryPoint = "GetOpenFileName", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool GetOpenFileName([In, Out] ref OpenFileName p0);
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[DllImport("Comdlg32.dll", EntryPoint = "GetOpenFileName", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool GetOpenFileName([In, Out] ref OpenFileNameAnsi p0);

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[DllImport("Comdlg32.dll", EntryPoint = "GetSaveFileName", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool GetSaveFileName([In, Out] ref OpenFileName p0);

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[DllImport("Shell32.dll", EntryPoint = "SHBrowseForFolderW", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern nint SHBrowseForFolder(ref SelectFolderInfo p0);

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[DllImport("Shell32.dll", EntryPoint = "SHGetPathFromIDListW", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool SHGetPathFromIDList(nint p0, [MarshalAs(UnmanagedType.LPWStr)] string p1);

		/// <summary>
		/// One dialog filter entry: Type is the text shown to the user and Filters are the patterns
		/// it matches. SaveFile also uses Filters[0] of the first entry as the default extension.
		/// </summary>
		public class Filter {
			public readonly string Type;
			public readonly string[] Filters;

			public Filter(
				string type,
				[Localizable(false)] params string[] extensions) {
				Type = type;
				Filters = extensions;
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SelectFolderInfo {

			public nint hwndOwner;
			public nint pidlRoot;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string pszDisplayName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpszTitle;
			public long ulFlags;
			public BrowseCallbackProc lpfn;
			public nint lParam;
			public long iImage;
		}

		/// <summary>
		/// Values are the Win32 OFN_ option bits, combined with | into the Flags field.
		/// </summary>
		[Flags]
		public enum DialogFlag : uint {
			AllowMultiSelect = 0x00000200,
			CreatePrompt = 0x00002000,
			DontAddToRecent = 0x02000000,
			EnableHook = 0x00000020,
			EnableIncludeNotify = 0x00400000,
			EnableSizing = 0x00800000,
			EnableTemplate = 0x00000040,
			EnableTemplateHandle = 0x00000080,
			Explorer = 0x00080000,
			ExtensionDifferent = 0x00000400,
			FileMustExist = 0x00001000,
			ForceShowHidden = 0x10000000,
			HideReadOnly = 0x00000004,
			LongNames = 0x00200000,
			NoChangeDir = 0x00000008,
			NoDereferenceLinks = 0x00100000,
			NoLongNames = 0x00040000,
			NoNetworkButton = 0x00020000,
			NoReadOnlyReturn = 0x00008000,
			NoTestFileCreate = 0x00010000,
			NoValidate = 0x00000100,
			OverwritePrompt = 0x00000002,
			PathMustExist = 0x00000800,
			Readonly = 0x00000001,
			ShareAware = 0x00004000,
			ShowHelp = 0x00000010,
		}

		/// <summary>
		/// Same field order as OpenFileName, except that File is a raw char pointer, so the caller
		/// provides the buffer the dialog writes the path into.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct OpenFileNameAnsi {
			public int StructSize;
			public nint Owner;
			public nint Instance;
			public string Filter2;
			public string CustomFilter;
			public int MaxCustomFilter;
			public int FilterIndex;
			public unsafe char* File;
			public int MaxFile;
			public string FileTitle;
			public int MaxFileTitle;
			public string InitialDir;
			public string Title;
			public DialogFlag Flags;
			public short FileOffset;
			public short FileExtension;
			public string DefaultExtension;
			public nint CustomData;
			public BrowseCallbackProc2 Hook;
			public string TemplateName;
			public nint ReservedPointer;
			public int ReservedFlags;
			public int FlagsEx;
		}

		/// <summary>
		/// Sequential layout of the Win32 OPENFILENAME structure. Field order must not change,
		/// because the dialog reads the fields by position.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct OpenFileName {
			public int StructSize;
			public nint Owner;
			public nint Instance;
			public string Filter3;
			public string CustomFilter;
			public int MaxCustomFilter;
			public int FilterIndex;
			public string File;
			public int MaxFile;
			public string FileTitle;
			public int MaxFileTitle;
			public string InitialDir;
			public string Title;
			public DialogFlag Flags;
			public short FileOffset;
			public short FileExtension;
			public string DefaultExtension;
			public nint CustomData;
			public BrowseCallbackProc2 Hook;
			public string TemplateName;
			public nint ReservedPointer;
			public int ReservedFlags;
			public int FlagsEx;
		}

		[Localizable(false)]
		private static string getFilterString(Filter[] filter) {
			var s = "";
			// An empty filter array yields one fixed constant instead of any per-filter text.
			if (filter.Length == 0) s = StringLookup.Decode2(-268987548 + 1002891098 ^ 733904672); else {
				// For a Filter with type T and extensions a and b, each pass appends T, a
				// separator, the joined list a, b, another separator, the same joined list again,
				// and a closing separator. The join separator goes only between extensions, never
				// after the last one.
				foreach (var filterPretty in filter) {
					s += filterPretty.Type + StringLookup.Decode2(-(-593454268) ^ 593453438);
					for (var i = 0; i < filterPretty.Filters.Length; i++) {
						s += filterPretty.Filters[i];
						if (i != filterPretty.Filters.Length - 1)
							s += StringLookup.Decode2(1258713638 ^ 1258715118);
					}

					s += StringLookup.Decode2(245044951 ^ 245043993);
					for (var i = 0; i < filterPretty.Filters.Length; i++) {
						s += filterPretty.Filters[i];
						if (i != filterPretty.Filters.Length - 1)
							s += StringLookup.Decode2(1304992816 << 6 ^ 1915161032);
					}

					s += StringLookup.Decode2(~-1006664374 ^ 1006665571);
				}

				// One more constant closes the whole list after the last filter.
				s += StringLookup.Decode2(-1682236344 ^ -1682237026);
			}

			return s;
		}

		public static bool OpenFile(
			ref string path,
			out string selected,
			params Filter[] filter) {
			OpenFileName ofn1;
			ofn1 = default;
			ofn1.Owner = WorldCreator.Window.Handle;
			// The API checks StructSize against the marshalled size of the structure, so it is
			// taken from the filled local.
			ofn1.StructSize = Marshal.SizeOf(ofn1);

			ofn1.Filter3 = getFilterString(filter);
			// 256 NUL characters form the dialog's result buffer, and MaxFile reports that same
			// length to it.
			var lpstrFile = new string(new char[256]);
			ofn1.File = lpstrFile;
			// The starting folder is the directory part of path after a fixed suffix is appended
			// to it.
			ofn1.InitialDir = Path.GetDirectoryName(
				path + StringLookup.Decode2(-1407510532 ^ -1407512032));
			ofn1.MaxFile = lpstrFile.Length;
			var lpstrFileTitle = new string(new char[64]);
			ofn1.FileTitle = lpstrFileTitle;
			ofn1.MaxFileTitle = lpstrFileTitle.Length;
			ofn1.Title = Strings.Dialog_OpenFile;
			ofn1.Flags = DialogFlag.FileMustExist |
				DialogFlag.NoChangeDir;
			/*
			*  return comment of FileDialog.DialogFlag.NoChangeDir in MSDN:
			*  The restore directory option does not work for the GetOpenFileName and GetSaveFileName functions
			*/
			if (GetOpenFileName(ref ofn1)) {
				// path becomes the folder of the chosen file, so the next dialog opens there.
				selected = ofn1.File.Trim();
				path = Path.GetDirectoryName(selected);
				WorldCreator.Input.ClearInput();
				return true;
			}

			selected = "";
			WorldCreator.Input.ClearInput();
			return false;
		}

		public static bool SaveFile(
			ref string path,
			string fileName,
			out (string Path, int Extension) selected,
			params Filter[] filter) {
			if (path == null) path = "";
			OpenFileName ofn1;
			ofn1 = default;
			ofn1.Owner = WorldCreator.Window.Handle;
			ofn1.StructSize = Marshal.SizeOf(ofn1);
			ofn1.Filter3 = getFilterString(filter);
			var file = new char[256];
			// The suggested name is copied to the start of the 256-character buffer and cut at 256
			// characters. The rest stays NUL, so "map" leaves 253 zero characters after it.
			fileName.CopyTo(0, file, 0, fileName.Length.Min(file.Length));
			var lpstrFile = new string(file);
			ofn1.File = lpstrFile;
			ofn1.InitialDir = Path.GetDirectoryName(path + StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399946127));
			ofn1.MaxFile = lpstrFile.Length;
			var lpstrFileTitle = new string(new char[64]);
			ofn1.FileTitle = lpstrFileTitle;
			ofn1.MaxFileTitle = lpstrFileTitle.Length;
			ofn1.Title = Strings.Dialog_SaveFile;
			// The first extension of the first filter becomes the default extension, which the
			// dialog appends when the typed name has none.
			if (filter.Length != 0)
				ofn1.DefaultExtension = filter[0].Filters[0];
			ofn1.Flags = DialogFlag.CreatePrompt | DialogFlag.NoChangeDir | DialogFlag.OverwritePrompt;
			if (GetSaveFileName(ref ofn1)) {
				// FilterIndex is the 1-based position of the filter chosen in the dialog, so 1
				// means the first Filter passed in.
				selected.Extension = ofn1.FilterIndex;
				selected.Path = ofn1.File.Trim();
				WorldCreator.Input.ClearInput();
				path = Path.GetDirectoryName(selected.Path);
				return true;
			}

			selected.Path = "";
			selected.Extension = 0;
			WorldCreator.Input.ClearInput();
			return false;
		}
	}
}
