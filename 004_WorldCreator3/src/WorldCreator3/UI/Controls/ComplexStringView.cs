namespace WorldCreator3.UI.Controls;

/// <summary>
/// A text shown in a style of its own.
/// </summary>
internal class ComplexStringView : StringView
{
    public ComplexStringView(string text, string styleName) : base(text)
    {
        StyleName = styleName;
    }
}
