namespace WorldCreator3.UI;

/// <summary>
/// Glyphs of the Font Awesome icon font, shown as text in controls whose style uses that font.
/// </summary>
public static class FontAwesome
{
    public const string Plus = "\uf067";
    public const string Times = "\uf00d";
    public const string Copy = "\uf0c5";
}
