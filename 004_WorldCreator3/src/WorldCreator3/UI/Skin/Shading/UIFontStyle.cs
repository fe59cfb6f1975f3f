namespace WorldCreator3.UI.Skin.Shading
{
    public enum UIFontStyle
    {
        Normal,
        Bold,
        Italic,
        /// <summary>
        /// BoldItalic is its own value, not Bold and Italic combined.
        /// </summary>
        BoldItalic
    }
}
