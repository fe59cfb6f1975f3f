namespace WorldCreator3.UI;

public enum InputEventType
{
    /// <summary>
    /// None is zero, the value of an unset event type.
    /// </summary>
    None,
    MouseDown,
    MouseUp,
    MouseMove,
    Scroll,
    KeyInput,
    CharacterInput
}
