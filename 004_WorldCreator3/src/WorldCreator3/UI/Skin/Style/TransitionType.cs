namespace WorldCreator3.UI.Skin.Style
{
    /// <summary>
    /// Control events that a draw element can answer with a transition to another draw element.
    /// </summary>
    public enum TransitionType
    {
        None,
        MouseEnter,
        MouseLeave,
        MouseDown,
        MouseUp,
        Focus,
        FocusLost
    }
}
