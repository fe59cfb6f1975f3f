namespace WorldCreator3.UI;

/// <summary>
/// Placement inside the free space. LeftCenter and RightCenter are the same places as Left and
/// Right.
/// </summary>
public enum Alignment
{
    Center,
    Left,
    Right,
    Top,
    Bottom,
    LeftTop,
    RightTop,
    LeftBottom,
    RightBottom,
    LeftCenter = Left,
    RightCenter = Right
}
