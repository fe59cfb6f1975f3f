namespace WorldCreator3.UI.Controls;

/// <summary>
/// A plain text; UILoader names its style after it.
/// </summary>
internal class Label : Control
{
}
