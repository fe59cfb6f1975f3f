namespace WorldCreator3.Util.Platform {
	public static partial class FileDialog {
		/// <summary>
		/// BFFCALLBACK of SHBrowseForFolder (SelectFolderInfo.lpfn).
		/// </summary>
		public delegate int BrowseCallbackProc(nint hwnd, uint uMsg, nint lParam, nint lpData);

		/// <summary>
		/// Hook procedure of the open and save dialogs (the Hook fields).
		/// </summary>
		public delegate nint BrowseCallbackProc2(nint hWnd, uint uMsg, nint wParam, nint lParam);
	}
}
