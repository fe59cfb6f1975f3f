/*
 * Holds four edge insets in the order left, top, right, bottom. Constructors set them uniformly,
 * symmetrically or one by one, and the struct also gives the summed widths and heights and indexed
 * access to each edge.
 */
using System.Numerics;

namespace WorldCreator3.UI;

public struct Margin
{
    public float Left, Top, Right, Bottom;
    public Margin(float left, float top, float right, float bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }
    public Margin(float all = 0f)
    {
        Left = Top = Right = Bottom = all;
    }
    /// <summary>
    /// The width fills both Left and Right, and the height fills both Top and Bottom, so (10, 5)
    /// gives 10, 5, 10, 5.
    /// </summary>
    public Margin(float width, float height)
    {
        Left = Right = width;
        Top = Bottom = height;
    }

    public float Width => Left + Right;
    public float Height => Top + Bottom;

    /// <summary>
    /// Index 0 to 3 maps to Left, Top, Right, Bottom, and any other index throws.
    /// </summary>
    public float this[int i]
    {
        get
        {
            switch (i)
            {
                case 0: return Left;
                case 1: return Top;
                case 2: return Right;
                case 3: return Bottom;
            }

            throw new ArgumentOutOfRangeException();
        }
        set
        {
            switch (i)
            {
                case 0: Left = value;break;
                case 1: Top = value;break;
                case 2: Right = value;break;
                case 3: Bottom = value;break;
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
