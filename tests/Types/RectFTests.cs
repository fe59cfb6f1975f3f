using System.Numerics;
using WorldCreator3.Core.Types;
using Xunit;

namespace Tests.Types;

public class RectFTests
{
    [Theory]
    // Overlapping the right and bottom edges: only the shared part is left.
    [InlineData(0.5f, 0.25f, 1f, 1f, 0.5f, 0.25f, 0.5f, 0.75f)]
    // Overlapping the left and top edges.
    [InlineData(-0.5f, -1f, 1f, 1.5f, 0f, 0f, 0.5f, 0.5f)]
    // Inside: unchanged.
    [InlineData(0.25f, 0.25f, 0.5f, 0.5f, 0.25f, 0.25f, 0.5f, 0.5f)]
    // Covering the whole clip rectangle: cut to it.
    [InlineData(-1f, -1f, 3f, 3f, 0f, 0f, 1f, 1f)]
    public void Clip_keeps_the_part_inside(float x, float y, float w, float h, float ex, float ey, float ew, float eh)
    {
        var unit = new RectF(0, 0, 1, 1);
        var area = new RectF(x, y, w, h);

        unit.Clip(ref area);

        Assert.Equal(new RectF(ex, ey, ew, eh), area);
        Assert.Equal(new RectF(0, 0, 1, 1), unit);
    }

    [Fact]
    public void Clip_of_a_rect_outside_leaves_nothing_to_visit()
    {
        // CPUTexture.CopyTo loops from Left to Right and Top to Bottom of the clipped area.
        var unit = new RectF(0, 0, 1, 1);
        var right = new RectF(1.5f, 0.2f, 0.5f, 0.5f);
        var above = new RectF(0.2f, -2f, 0.5f, 0.5f);

        unit.Clip(ref right);
        unit.Clip(ref above);

        Assert.Equal(0, right.Width);
        Assert.True(right.Right <= right.Left);
        Assert.Equal(0, above.Height);
        Assert.True(above.Bottom <= above.Top);
    }

    [Fact]
    public void Grow_extends_every_side_and_keeps_the_center()
    {
        // The export area's grab zone: 25 px around the rectangle.
        var bounds = new RectF(100, 40, 50, 20);

        RectF grown = bounds.Grow(25);

        Assert.Equal(new RectF(75, 15, 100, 70), grown);
        Assert.Equal(bounds.Center, grown.Center);
        Assert.True(grown.Contains(new Vector2(80, 20)));
        Assert.False(bounds.Contains(new Vector2(80, 20)));
        Assert.False(grown.Contains(new Vector2(70, 20)));
    }
}
