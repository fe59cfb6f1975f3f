namespace WorldCreator3.UI;

/// <summary>
/// The canvas layers; Default and Overlay index the canvas roots, Dialog is the dialog root.
/// </summary>
public enum UILayer
{
    Default = 0,
    Overlay = 1,
    Dialog = 2
}
