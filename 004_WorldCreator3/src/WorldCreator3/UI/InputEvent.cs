/*
 * Describes one input occurrence (scroll, mouse move, button press or release, key, or typed
 * character) as an object built through static factory methods, each setting Type plus only the
 * fields that kind needs and leaving the rest at defaults. Handlers that receive the event record
 * what they did through StartDrag, Use, Delete and Focus. The setters are private, so these flags
 * can only be switched on, never back off.
 */
using System.Numerics;
using Veldrid;
using Veldrid.Sdl2;
namespace WorldCreator3.UI;
public class InputEvent
{
    public const MouseButton MouseButtonLeft = MouseButton.Left;
    /// <summary>
    /// Offers the same left-button value under the name InputEvent.MouseButtons.Left.
    /// </summary>
    public static class MouseButtons { public const MouseButton Left = MouseButtonLeft; }
    public InputEventType Type { get; private set; } = InputEventType.None;
    /// <summary>
    /// Stays publicly settable so the position can be filled in or adjusted after the event is
    /// created.
    /// </summary>
    public Vector2 MousePosition { get; set; }
    public Vector2 MouseDelta { get; private set; }
    public MouseButton MouseButton { get; private set; }
    public SDL_Keycode Key { get; private set; }
    public Settings.InputState KeyState { get; private set; }
    public SDL_Keymod ModifierKeys { get; private set; }
    /// <summary>
    /// Only CharacterInput sets this; events from every other factory leave it null.
    /// </summary>
    public String Character { get; private set; }
    public float Scroll { get; private set; }
    /// <summary>
    /// Null until a handler calls StartDrag.
    /// </summary>
    public Control? Dragged { get; private set; }
    public bool Used { get; private set; }
    public bool Deleted { get; private set; }
    public bool FocusChanged { get; private set; }
    public static InputEvent Scrolled(Vector2 position, float scroll) =>
        new()
        {
            Type = InputEventType.Scroll,
            Scroll = scroll,
            MousePosition = position
        };
    public static InputEvent MouseMoved(Vector2 position, Vector2 delta) =>
        new()
        {
            Type = InputEventType.MouseMove,
            MouseDelta = delta,
            MousePosition = position
        };
    public static InputEvent MousePress(Vector2 position, MouseButton button, SDL_Keymod modifierKeys) =>
        new()
        {
            Type = InputEventType.MouseDown,
            MouseButton = button,
            MousePosition = position,
            ModifierKeys = modifierKeys
        };
    public static InputEvent MouseUp(Vector2 position, MouseButton button, SDL_Keymod modifierKeys) =>
        new()
        {
            Type = InputEventType.MouseUp,
            MouseButton = button,
            MousePosition = position,
            ModifierKeys = modifierKeys
        };
    /// <summary>
    /// Key and character events carry no position, so MousePosition stays at the zero vector unless
    /// set afterwards.
    /// </summary>
    public static InputEvent KeyInput(SDL_Keycode key, SDL_Keymod modifierKeys, Settings.InputState state) =>
        new()
        {
            Type = InputEventType.KeyInput,
            Key = key,
            ModifierKeys = modifierKeys,
            KeyState = state
        };
    public static InputEvent CharacterInput(string key, SDL_Keymod modifierKeys) =>
        new()
        {
            Type = InputEventType.CharacterInput,
            Character = key,
            ModifierKeys = modifierKeys
        };
    public void StartDrag(Control c)
    {
        Dragged = c;
    }
    public void Use() => Used = true;
    public void Delete() => Deleted = true;
    public void Focus() => FocusChanged = true;
}
