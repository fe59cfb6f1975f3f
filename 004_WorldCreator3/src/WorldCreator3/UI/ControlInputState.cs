namespace WorldCreator3.UI;

/// <summary>
/// Whether the mouse is over a control (Control.CurrentState).
/// </summary>
public enum ControlInputState
{
    Normal,
    Hover
}
