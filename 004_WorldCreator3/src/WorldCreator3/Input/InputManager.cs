/*
 * Tracks keyboard and mouse state from Veldrid input snapshots, keeping current and previous
 * arrays so press and release edges can be queried per frame. Update is meant to run once per
 * frame. While the window is unfocused, Update zeroes the deltas and clears keys and buttons that
 * had events. On the first focused frame after that, the snapshot position becomes the delta
 * baseline, so the cursor jump is not reported as movement.
 */
using System;
using Veldrid;
using Veldrid.Sdl2;
using System.Numerics;

namespace WorldCreator3.Input;

public class InputManager
{
    /// <summary>
    /// Sized by the number of names in each enum and indexed by the enum value cast to int.
    /// </summary>
    private readonly bool[] previousKeyStates;
    private readonly bool[] keyStates;
    private readonly bool[] previousMouseButtonStates;
    private readonly bool[] mouseButtonStates;
    private Vector2 previousMousePosition;
    private bool previousFocused;

    public Vector2 MouseDelta { get; private set; }

    public Vector2 MousePosition { get; private set; }

    public float MouseWheelDelta { get; private set; }

    public InputManager()
    {
        int keyCount = Enum.GetNames(typeof(Key)).Length;
        keyStates = new bool[keyCount];
        previousKeyStates = new bool[keyCount];

        int mouseButtonCount = Enum.GetNames(typeof(MouseButton)).Length;
        mouseButtonStates = new bool[mouseButtonCount];
        previousMouseButtonStates = new bool[mouseButtonCount];

        previousFocused = false;
    }

    public void Update(InputSnapshot snapshot)
    {
        // previousFocused is set while unfocused, so windowGainedFocus is true only on the first
        // focused frame after an unfocused one; it starts false, so the very first frame does not
        // count.
        bool windowGainedFocus = false;
        if (WorldCreator.Window.Focused) 
        {
            if (previousFocused)
            {
                previousFocused = false;
                windowGainedFocus = true;
            }
        }
        else
        {
            previousFocused = true;
        }

        // SDL mouse capture is requested every frame so mouse events keep arriving while the
        // cursor is outside the window.
        Sdl2Native.SDL_CaptureMouse(true);
        if (!WorldCreator.Window.Focused) 
        {
            previousMousePosition = MousePosition;
            MouseDelta = Vector2.Zero;
            MouseWheelDelta = 0;

            // The previous arrays still shift while unfocused, so a key that was down reports as
            // released once.
            keyStates.CopyTo(previousKeyStates, 0);
            foreach (KeyEvent ke in snapshot.KeyEvents)
                keyStates[(int)ke.Key] = false;

            mouseButtonStates.CopyTo(previousMouseButtonStates, 0);
            foreach (MouseEvent me in snapshot.MouseEvents)
                mouseButtonStates[(int)me.MouseButton] = false;
            return;
        }

        if (windowGainedFocus)
        {
            // Using the snapshot position as the baseline makes MouseDelta zero on the focus-gain
            // frame.
            previousMousePosition = snapshot.MousePosition;
        }
        else
        {
            previousMousePosition = MousePosition;
        }

        MousePosition = snapshot.MousePosition;
        MouseDelta = MousePosition - previousMousePosition;
        MouseWheelDelta = snapshot.WheelDelta;

        keyStates.CopyTo(previousKeyStates, 0);
        foreach (KeyEvent ke in snapshot.KeyEvents) 
        {
            // On the first focused frame every key with an event takes the state that ke.Down
            // reports.
            if (windowGainedFocus)
            {
                keyStates[(int)ke.Key] = ke.Down;
            }
            else
            {
                keyStates[(int)ke.Key] = ke.Down;

            }
        }

        mouseButtonStates.CopyTo(previousMouseButtonStates, 0);
        foreach (MouseEvent me in snapshot.MouseEvents)
        {
            if (windowGainedFocus)
            {
                // On the focus-gain frame, a button with an event is marked down unless it is the
                // middle button, whatever me.Down says.
                mouseButtonStates[(int)me.MouseButton] = me.MouseButton != MouseButton.Middle;
            }
            else
            {
                mouseButtonStates[(int)me.MouseButton] = me.Down;
            }

        }
    }

    /// <summary>
    /// Only pumps the window's events; the state arrays are left as they are.
    /// </summary>
    public void ClearInput()
    {
        WorldCreator.Window.PumpEvents();
    }

    public bool IsKeyDown(Key key) => keyStates[(int)key];
    public bool WasKeyDown(Key key) => previousKeyStates[(int)key];
    /// <summary>
    /// True for one frame: up now and down in the previous Update.
    /// </summary>
    public bool IsKeyReleased(Key key) => !keyStates[(int)key] && previousKeyStates[(int)key];
    public bool IsKeyPressed(Key key) => keyStates[(int)key] && !previousKeyStates[(int)key];

    public bool IsButtonDown(MouseButton button) => mouseButtonStates[(int)button];
    public bool IsButtonReleased(MouseButton button) => !mouseButtonStates[(int)button] && previousMouseButtonStates[(int)button];
    public bool IsButtonPressed(MouseButton button) => mouseButtonStates[(int)button] && !previousMouseButtonStates[(int)button];
}
