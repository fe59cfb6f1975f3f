namespace WorldCreator3.UI.Controls;

/// <summary>
/// A button of a dialog's title bar, placed by its horizontal alignment (-1 left, 0 centre,
/// 1 right).
/// </summary>
internal class TitlebarButton : Control
{
    public TitlebarButton(int alignment)
    {
        LayoutMode = LayoutMode.Content;
        HorizontalAlignment = alignment;
        StyleName = nameof(TitlebarButton);
        Selectable = true;
    }
}
