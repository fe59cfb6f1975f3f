namespace WorldCreator3.UI;

/// <summary>
/// How a control gets its size on one axis: Absolute uses AbsoluteWidth/Height, Content the size
/// its style asks for, Fill a share of the space its siblings leave, Shrink the extent of its
/// children. Content, Fill and Shrink ask for at least what their style draws (a text, an icon).
/// </summary>
public enum LayoutMode
{
    Absolute,
    Content,
    Fill,
    Shrink
}
