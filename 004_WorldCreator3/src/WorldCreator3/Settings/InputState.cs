namespace WorldCreator3.Settings
{
    /// <summary>
    /// State of a key in a key input event.
    /// </summary>
    public enum InputState
    {
        Down,
        Up,
        Press,
        Repeat
    }
}
