// Stand-in for the Veldrid library (not served by any registry): the input snapshot that a window
// yields each frame, with the key events of the SDL events it took from the queue.
using System.Numerics;

namespace Veldrid
{
	public struct KeyEvent
	{
		public Key Key;
		public bool Down;
	}

	public struct MouseEvent
	{
		public MouseButton MouseButton;
		public bool Down;
	}

	public interface InputSnapshot
	{
		IReadOnlyList<KeyEvent> KeyEvents { get; }
		IReadOnlyList<MouseEvent> MouseEvents { get; }
		Vector2 MousePosition { get; }
		float WheelDelta { get; }
	}
}
