namespace WorldCreator3.UI.Controls.State
{
    /// <summary>
    /// Marks the controls that report a changed value.
    /// </summary>
    public interface IBooleanValue
    {
    }

    /// <summary>
    /// Names of child controls that list states look up.
    /// </summary>
    public static class ControlSettings
    {
        public const string ExportListTitleName = nameof(ExportListTitleName);
    }

    /// <summary>
    /// Text placed between an axis name and its value box.
    /// </summary>
    public static class DataVisualizer
    {
        public const string SeperatorCharText = ": ";
    }
}
