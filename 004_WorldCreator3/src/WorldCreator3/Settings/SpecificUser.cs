namespace WorldCreator3.Settings
{
    /// <summary>
    /// Names of the per-user settings that are bound by name.
    /// </summary>
    static class SpecificUser
    {
        public const string UseTextureImportPattern = nameof(UseTextureImportPattern);
    }
}
