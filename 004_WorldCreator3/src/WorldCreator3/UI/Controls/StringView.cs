namespace WorldCreator3.UI.Controls;

/// <summary>
/// A control that shows a text.
/// </summary>
internal class StringView : Control
{
    public StringView(string text = null)
    {
        LayoutMode = LayoutMode.Content;
        Text = text;
    }
}
