/*
 * Shows a small modal popup over the main window that lists the given strings, and returns the
 * index the user picked. Run registers a window class and creates the popup with a list control
 * and a second child control. It fills the list, then pumps messages until WindowProc posts a
 * quit. Run and WindowProc share the static comboBox handle and selectedIndex, which carries the
 * result out of the message loop.
 */
namespace WindowHost {
	using static Interop.NativeMethods;
	using Veldrid.Sdl2;
	using System.Diagnostics;
	using System.Text;
	using System;
	using Strings2;

	internal static class MessageWindow {
		private const uint CB_ADDSTRING = 0x0143;
		private const uint CB_GETCURSEL = 0x0147;
		private const uint CB_SETCURSEL = 0x014E;

		private static IntPtr comboBox;
		private static int selectedIndex;

		public static int Run(string[] entries) {
			selectedIndex = 0;
			IntPtr currenthandle = Process.GetCurrentProcess().Handle;
			WndClass window = WndClass.Create();
			window.style = ClassStyles.HorizontalRedraw | ClassStyles.VerticalRedraw;
			window.lpfnWndProc = WindowProc;
			window.cbClsExtra = 0;
			window.cbWndExtra = 0;
			window.hCursor = LoadCursor(IntPtr.Zero, new IntPtr(32512)); //IDC_ARROW
			window.hInstance = currenthandle;
			window.hbrBackground = GetStockObject(StockObjects.WHITE_BRUSH);
			window.lpszMenuName = null;
			window.lpszClassName = StringLookup.Decode2(1034271107 ^ 1034271909);
			window.hIconSm = LoadIcon(IntPtr.Zero, 32512); // IDI_APPLICATION
			// The class atom, cast to 16 bits, is passed to CreateWindowEx in place of the class
			// name string.
			ushort atom = (ushort) RegisterClassEx(ref window);
			var Bounds = WorldCreator3.WorldCreator.Window.Bounds;
			// Centres the popup horizontally on the main window: with X 100 and width 800, the
			// left edge is 100 + 400 - 150 = 350. The top edge sits 25 pixels above the main
			// window's vertical centre.
			IntPtr hwnd = CreateWindowEx(
				0x88u, // WS_EX_TOOLWINDOW | WS_EX_TOPMOST
				atom,
				StringLookup.Decode2(-1682236344 ^ -1682237058),
				0x80C00000u, // WS_POPUP | WS_CAPTION
				(int) (Bounds.Position.X + Bounds.Width / 2 - 150),
				(int) (Bounds.Position.Y + Bounds.Height / 2 - 25),
				300,
				100,
				WorldCreator3.WorldCreator.Window.Handle,
				IntPtr.Zero,
				currenthandle,
				IntPtr.Zero);
			comboBox = CreateWindow(
				StringLookup.Decode2(353905161 << 2 ^ 1415621954),
				StringLookup.Decode2(2134468170 ^ 2134467376),
				WindowStyles.WS_CHILD | WindowStyles.WS_VISIBLE | WindowStyles.CBS_SIMPLE | WindowStyles.CBS_DROPDOWN | WindowStyles.CBS_HASSTRINGS,
				5, 5, 280, 1000,
				hwnd,
				IntPtr.Zero,
				currenthandle,
				IntPtr.Zero);
			IntPtr hwndButton = CreateWindow(
				StringLookup.Decode2(-1407510532 ^ -1407511942),
				StringLookup.Decode2(-545438425 ^ -545439567),
				WindowStyles.WS_CHILD | WindowStyles.WS_MAXIMIZEBOX | WindowStyles.WS_VISIBLE | WindowStyles.CBS_SIMPLE,
				115, 35, 60, 25,
				hwnd,
				IntPtr.Zero,
				currenthandle,
				IntPtr.Zero);
			StringBuilder[] items = new StringBuilder[entries.Length];
			// Strings are appended in order and no sort style is set, so list index i matches
			// entries[i].
			for (int i = 0; i < entries.Length; i++) {
				items[i] = new StringBuilder(entries[i]);
				SendStringMessage(
					comboBox,
					CB_ADDSTRING,
					(UIntPtr) 0,
					items[i]);
			}
			SendMessage(
				comboBox,
				CB_SETCURSEL,
				(UIntPtr) 0,
				0);
			ShowWindow(hwnd, 1);
			UpdateWindow(hwnd);
			NativeMessage msg;
			// Blocks until PostQuitMessage in WindowProc makes GetMessage return 0. Messages for
			// other windows on this thread are dispatched meanwhile.
			while (GetMessage(out msg, IntPtr.Zero, 0, 0) != 0) {
				TranslateMessage(ref msg);
				DispatchMessage(ref msg);
			}
			DestroyWindow(hwnd);
			// Unregistering lets a later Run register the same class name again.
			UnregisterClass(window.lpszClassName, window.hInstance);
			return selectedIndex;
		}

		private static IntPtr WindowProc(
			IntPtr hWnd,
			uint msg,
			IntPtr wParam,
			IntPtr lParam) {
			switch ((WindowMessage) msg) {

				case WindowMessage.COMMAND:

					// Any command with notification code zero reads the current selection and ends
					// the loop. CB_GETCURSEL gives -1 when nothing is selected, as with an empty
					// entries array.
					if (HiWord(wParam) == 0) {
						selectedIndex = SendMessage(comboBox, CB_GETCURSEL, (UIntPtr) 0, 0).ToInt32();
						PostQuitMessage(0);
						return (IntPtr) 1;
					}

					break;
			}

			return DefWindowProc(
				hWnd,
				msg,
				wParam,
				lParam);
		}
	}
}
