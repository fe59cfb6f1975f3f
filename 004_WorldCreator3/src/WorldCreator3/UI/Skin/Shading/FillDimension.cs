using System;

namespace WorldCreator3.UI.Skin.Shading
{
    /// <summary>
    /// Axes on which a shape fills its control; shapes test it with HasFlag.
    /// </summary>
    [Flags]
    public enum FillDimension
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical
    }
}
