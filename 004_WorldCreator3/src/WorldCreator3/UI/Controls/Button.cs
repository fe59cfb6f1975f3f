namespace WorldCreator3.UI.Controls;

/// <summary>
/// A clickable text; UILoader names its style after it.
/// </summary>
internal class Button : Control
{
}
