namespace WorldCreator3.Settings.Attributes
{
    /// <summary>
    /// The kind of element a settings attribute builds.
    /// </summary>
    public enum ControlAttributeType
    {
        Control,
        SimpleControl,
        Group,
        Container,
        Tab,
        Tabs,
    }
}
