/*
 * Label that fills the available width, sizes its height to its content (the later assignments
 * win), and shows the given text in small-button-text style.
 */
using WorldCreator3.UI;

namespace LabelControls;

internal sealed class TitleLabel : Control
{
    public TitleLabel(string text)
    {
        HorizontalLayoutMode = LayoutMode.Fill;
        VerticalLayoutMode = LayoutMode.Shrink;
        StyleName = "small-button-text";
        VerticalLayoutMode = LayoutMode.Content;
        HorizontalLayoutMode = LayoutMode.Fill;
        MinWidth = 100;
        Text = text;
    }
}
