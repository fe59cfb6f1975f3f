namespace TextureSettingsUI
{
    /// <summary>
    /// The control name that the material option rows are built under.
    /// </summary>
    internal static class StyleName
    {
        public const string OptionsSettings = nameof(OptionsSettings);
    }
}
