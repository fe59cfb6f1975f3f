using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Interop
{
	/// <summary>
	/// Win32 (user32/gdi32) declarations for WindowHost.MessageWindow. Windows only; nothing on
	/// other systems calls them.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// A delegate placed in WndClass must stay referenced as long as the class is registered.
		/// Otherwise the collector frees it and Windows calls into freed code.
		/// </summary>
		public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[Flags]
		public enum ClassStyles : uint
		{
			VerticalRedraw = 0x0001,
			HorizontalRedraw = 0x0002,
		}

		[Flags]
		public enum WindowStyles : uint
		{
			/// <summary>
			/// CBS_ values are combo box styles. They mean something only for windows of the
			/// COMBOBOX class and overlap other classes' low style bits.
			/// </summary>
			CBS_SIMPLE = 0x0001,
			CBS_DROPDOWN = 0x0002,
			CBS_HASSTRINGS = 0x0200,
			WS_MAXIMIZEBOX = 0x00010000,
			WS_VISIBLE = 0x10000000,
			WS_CHILD = 0x40000000,
		}

		public enum StockObjects
		{
			WHITE_BRUSH = 0,
		}

		public enum WindowMessage : uint
		{
			COMMAND = 0x0111,
		}

		/// <summary>
		/// WNDCLASSEX; Create fills in the size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WndClass
		{
			public uint cbSize;
			public ClassStyles style;
			public WndProc lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			public string lpszMenuName;
			public string lpszClassName;
			public IntPtr hIconSm;

			/// <summary>
			/// cbSize must equal the marshalled size, or RegisterClassEx fails. Marshal.SizeOf
			/// counts the string and delegate fields as pointers.
			/// </summary>
			public static WndClass Create() => new WndClass { cbSize = (uint)Marshal.SizeOf<WndClass>() };
		}

		/// <summary>
		/// MSG.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct NativeMessage
		{
			/// <summary>
			/// Field order follows MSG, with its POINT split into ptX and ptY.
			/// </summary>
			public IntPtr hwnd;
			public uint message;
			public IntPtr wParam;
			public IntPtr lParam;
			public uint time;
			public int ptX;
			public int ptY;
		}

		/// <summary>
		/// Gives the class atom, or 0 on failure with the reason in the last Win32 error.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern ushort RegisterClassEx(ref WndClass lpwcx);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool UnregisterClass(string lpClassName, IntPtr hInstance);

		/// <summary>
		/// lpClassName is a class atom from RegisterClassEx.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateWindowEx(uint dwExStyle, IntPtr lpClassName, string lpWindowName, uint dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

		/// <summary>
		/// CreateWindow is a macro over CreateWindowEx without extended styles.
		/// </summary>
		public static IntPtr CreateWindow(string lpClassName, string lpWindowName, WindowStyles dwStyle,
			int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam) =>
			CreateWindowEx(0, lpClassName, lpWindowName, (uint)dwStyle, x, y, nWidth, nHeight, hWndParent, hMenu, hInstance, lpParam);

		[DllImport("user32.dll")]
		public static extern bool DestroyWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		public static extern bool UpdateWindow(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

		[DllImport("gdi32.dll")]
		public static extern IntPtr GetStockObject(StockObjects fnObject);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, UIntPtr wParam, IntPtr lParam);

		/// <summary>
		/// The window writes its reply into the StringBuilder, so its capacity must hold the whole
		/// text plus the terminator.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode)]
		public static extern IntPtr SendStringMessage(IntPtr hWnd, uint msg, UIntPtr wParam, StringBuilder lParam);

		/// <summary>
		/// Returns 0 on WM_QUIT and -1 on error, so a message loop must run only while the result
		/// is above 0.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

		[DllImport("user32.dll")]
		public static extern bool TranslateMessage(ref NativeMessage lpMsg);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr DispatchMessage(ref NativeMessage lpMsg);

		[DllImport("user32.dll")]
		public static extern void PostQuitMessage(int nExitCode);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Bits 16 to 31. For a COMMAND wParam of 0x00050003 this gives 5, the notification code.
		/// </summary>
		public static int HiWord(IntPtr value) => (int)(((long)value >> 16) & 0xFFFF);
	}
}
