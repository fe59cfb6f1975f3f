namespace WorldCreator3.UI;

/// <summary>
/// Axis along which a control places its children one after the other. The values 0 and 1 pick
/// the X and Y components (UIEditor casts them); None stacks all children on the same area.
/// </summary>
public enum LayoutDirection
{
    Horizontal = 0,
    Vertical = 1,
    None = 2
}
