namespace WorldCreator3.UI.Controls;

/// <summary>
/// A button showing its text, as wide as AbsoluteWidth.
/// </summary>
internal class TextButton : Control
{
    public TextButton()
    {
        HorizontalLayoutMode = LayoutMode.Absolute;
        VerticalLayoutMode = LayoutMode.Content;
        StyleName = UILoader.GetStyle<Button>();
        Selectable = true;
    }
}
