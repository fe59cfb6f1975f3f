// Stand-in for Veldrid.Sdl2 (not served by any registry): SDL2 window, events and native calls
// without SDL. The window opens nothing on screen: it keeps the bounds it was created with, is
// focused, and exists until closed; Close() and SIGINT/SIGTERM are close requests, which the close
// handler may refuse. No window system sends events: pumping yields only those queued with
// SDL_PushEvent, as SDL hands them on. Event and key values are SDL2's.
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Veldrid.Sdl2
{
	[Flags]
	public enum SDL_WindowFlags : uint { Resizable = 0x20 }

	public enum SDL_EventType : uint
	{
		WindowEvent = 0x200,
		KeyDown = 0x300,
		KeyUp = 0x301,
		TextInput = 0x303,
		MouseMotion = 0x400,
		MouseButtonDown = 0x401,
		MouseButtonUp = 0x402,
		MouseWheel = 0x403,
	}

	public enum SDL_WindowEventID : byte { SizeChanged = 6 }

	public enum SDL_MouseButton : byte { Left = 1, Middle = 2, Right = 3 }

	[Flags]
	public enum SDL_Keymod : ushort
	{
		None = 0,
		LeftShift = 0x1,
		LeftControl = 0x40,
		KMOD_CTRL = 0xC0,
	}

	public enum SDL_Keycode : int
	{
		Backspace = 8, SDLK_BACKSPACE = 8,
		Tab = 9, SDLK_TAB = 9,
		Return = 13,
		Escape = 27, SDLK_ESCAPE = 27,
		Delete = 127, SDLK_DELETE = 127,
		C = 'c', c = 'c', SDLK_c = 'c',
		d = 'd',
		SDLK_s = 's',
		V = 'v', v = 'v', SDLK_v = 'v',
		SDLK_y = 'y',
		SDLK_z = 'z',
		K_F1 = 0x4000003A,
		SDLK_F2 = 0x4000003B,
		SDLK_F5 = 0x4000003E,
		SDLK_F6 = 0x4000003F,
		SDLK_F11 = 0x40000044,
		SDLK_F12 = 0x40000045,
		SDLK_HOME = 0x4000004A,
		SDLK_END = 0x4000004D,
		Right = 0x4000004F, SDLK_RIGHT = 0x4000004F,
		Left = 0x40000050, SDLK_LEFT = 0x40000050,
		Down = 0x40000051,
		Up = 0x40000052,
		KP_Enter = 0x40000058, SDLK_KP_ENTER = 0x40000058, KeypadEnter = 0x40000058,
	}

	public enum SDL_SystemCursor
	{
		Arrow = 0,
		IBeam = 1,
		SizeNWSE = 5,
		SizeNESW = 6,
		SizeWE = 7,
		SizeNS = 8,
		SizeAll = 9,
		Hand = 11,
	}

	public struct SDL_Cursor { }

	[StructLayout(LayoutKind.Sequential, Size = 56)]
	public struct SDL_Event
	{
		public SDL_EventType type;
		public uint timestamp;
	}

	public struct SDL_Keysym
	{
		public uint scancode;
		public SDL_Keycode sym;
		public SDL_Keymod mod;
		public uint unused;
	}

	public struct SDL_KeyboardEvent
	{
		public SDL_EventType type;
		public uint timestamp, windowID;
		public byte state, repeat, padding2, padding3;
		public SDL_Keysym keysym;
	}

	public unsafe struct SDL_TextInputEvent
	{
		public SDL_EventType type;
		public uint timestamp, windowID;
		public fixed byte text[32];
	}

	public struct SDL_MouseMotionEvent
	{
		public SDL_EventType type;
		public uint timestamp, windowID, which, state;
		public int x, y, xrel, yrel;
	}

	public struct SDL_MouseButtonEvent
	{
		public SDL_EventType type;
		public uint timestamp, windowID, which;
		public SDL_MouseButton button;
		public byte state, clicks, padding1;
		public int x, y;
	}

	public struct SDL_MouseWheelEvent
	{
		public SDL_EventType type;
		public uint timestamp, windowID, which;
		public int x, y;
		public uint direction;
	}

	public struct SDL_WindowEvent
	{
		public SDL_EventType type;
		public uint timestamp, windowID;
		public SDL_WindowEventID @event;
		public byte padding1, padding2, padding3;
		public int data1, data2;
	}

	public struct DragDropEvent
	{
		public string File;
	}

	public delegate void SDLEventHandler(ref SDL_Event ev);

	// Subscribers get each event that a window's PumpEvents takes from the queue.
	public static class Sdl2Events
	{
		internal static SDLEventHandler Handlers;
		public static void Subscribe(SDLEventHandler handler) => Handlers += handler;
	}

	public static unsafe class Sdl2Native
	{
		// The clipboard lives in this process only.
		private static string clipboard = string.Empty;
		internal static readonly System.Collections.Concurrent.ConcurrentQueue<SDL_Event> Events = new();

		public static int SDL_PushEvent(ref SDL_Event ev) { Events.Enqueue(ev); return 1; }

		public static string SDL_GetClipboardText() => clipboard;
		public static int SDL_SetClipboardText(string text) { clipboard = text ?? string.Empty; return 0; }
		public static byte* SDL_GetError() => null;
		public static int SDL_ShowCursor(int toggle) => toggle;
		public static SDL_Cursor SDL_CreateSystemCursor(SDL_SystemCursor id) => new SDL_Cursor();
		public static void SDL_SetCursor(SDL_Cursor cursor) { }
		public static int SDL_SetRelativeMouseMode(bool enabled) => 0;
		public static int SDL_CaptureMouse(bool enabled) => 0;
	}

	internal sealed class Snapshot : InputSnapshot
	{
		public readonly List<KeyEvent> Keys = new();
		public IReadOnlyList<KeyEvent> KeyEvents => Keys;
		public IReadOnlyList<MouseEvent> MouseEvents => Array.Empty<MouseEvent>();
		public Vector2 MousePosition { get; set; }
		public float WheelDelta => 0;
	}

	public class Sdl2Window
	{
		private readonly Snapshot snapshot = new Snapshot();

		public Rectangle Bounds { get; }
		public string Title { get; set; }
		public bool Focused => Exists;
		public bool Exists { get; private set; } = true;
		public bool CursorVisible { get; set; } = true;
		public IntPtr Handle => IntPtr.Zero;

		private Func<bool> closeRequested;
		private volatile bool quitSignalled;
		private readonly PosixSignalRegistration sigint, sigterm;

		// No file is ever dropped on a window that is not on screen.
		public event Action<DragDropEvent> DragDrop { add { } remove { } }
		// Asked on every close request; returning true keeps the window open.
		public void SetCloseRequestedHandler(Func<bool> handler) => closeRequested = handler;

		public Sdl2Window(string title, int x, int y, int width, int height, SDL_WindowFlags flags, bool threadedProcessing)
		{
			Title = title;
			Bounds = new Rectangle(x, y, width, height);
			// As with SDL, SIGINT and SIGTERM (Ctrl+C, kill) arrive as a request to close the window.
			sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnQuitSignal);
			sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnQuitSignal);
		}

		// A window that nobody asks about closing leaves the signal its usual effect.
		private void OnQuitSignal(PosixSignalContext context)
		{
			context.Cancel = closeRequested != null;
			quitSignalled = true;
		}

		public InputSnapshot PumpEvents()
		{
			if(quitSignalled)
			{
				quitSignalled = false;
				Close();
			}
			snapshot.Keys.Clear();
			while(Sdl2Native.Events.TryDequeue(out SDL_Event ev))
			{
				Sdl2Events.Handlers?.Invoke(ref ev);
				if((ev.type == SDL_EventType.KeyDown || ev.type == SDL_EventType.KeyUp) && KeyOf(Unsafe.As<SDL_Event, SDL_KeyboardEvent>(ref ev).keysym.sym) is Key key)
					snapshot.Keys.Add(new KeyEvent { Key = key, Down = ev.type == SDL_EventType.KeyDown });
			}
			return snapshot;
		}

		// The Veldrid key of an SDL key code: letters, F1 to F12, Escape, keypad Enter, left modifiers.
		private static Key? KeyOf(SDL_Keycode code) => (int)code switch
		{
			>= 'a' and <= 'z' => Enum.TryParse(((char)code).ToString().ToUpperInvariant(), out Key letter) ? letter : null,
			>= 0x4000003A and <= 0x40000045 => Enum.TryParse("F" + ((int)code - 0x40000039), out Key function) ? function : null,
			27 => Key.Escape,
			0x40000058 => Key.KeypadEnter,
			0x400000E0 => Key.ControlLeft,
			0x400000E1 => Key.ShiftLeft,
			0x400000E2 => Key.AltLeft,
			_ => null
		};

		public void SetMousePosition(Vector2 position) => snapshot.MousePosition = position;

		// A close request: the window goes away unless the handler keeps it.
		public void Close()
		{
			if(closeRequested?.Invoke() == true) return;
			Exists = false;
			sigint.Dispose();
			sigterm.Dispose();
		}
	}
}
