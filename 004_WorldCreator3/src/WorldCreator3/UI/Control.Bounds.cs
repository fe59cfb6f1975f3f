using System.Numerics;
using WorldCreator3.Core.Types;

namespace WorldCreator3.UI;

public partial class Control
{
    /// <summary>
    /// Bounds of the last layout, in canvas pixels.
    /// </summary>
    public RectF GlobalBounds => new(position.X, position.Y, size.X, size.Y);

    /// <summary>
    /// GlobalBounds cut to the area that the ancestors with ClipContent leave; empty when none.
    /// </summary>
    public RectF GlobalBoundsClipped
    {
        get
        {
            Vector2 min = Vector2.Max(clipMin, position);
            Vector2 max = Vector2.Max(min, Vector2.Min(clipMax, position + size));
            return new(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }
    }
}
