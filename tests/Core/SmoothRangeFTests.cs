using WorldCreator3.Core.Types;
using Xunit;

namespace Tests.Core;

public class SmoothRangeFTests
{
    [Fact]
    public void MovingTheInnerRangeKeepsTheSmoothEdgesAndClampCutsAllFour()
    {
        // A height rule with 5 units of smoothing below and 10 above.
        var range = new SmoothRangeF(10f, 20f, 5f, 30f);

        // The range slider drags the inner range; the smooth edges move with it.
        range.InnerRange = new RangeF(40f, 60f);
        Assert.Equal(35f, range.MinSmooth);
        Assert.Equal(70f, range.MaxSmooth);
        Assert.True(range.IsValid);

        // The slider normalises into 0..1 and clamps; inner and smooth values are cut alike.
        var clamped = new SmoothRangeF(-0.2f, 1.5f, -0.4f, 2f).Clamp(0f, 1f);
        Assert.Equal(0f, clamped.Min);
        Assert.Equal(0f, clamped.MinSmooth);
        Assert.Equal(1f, clamped.Max);
        Assert.Equal(1f, clamped.MaxSmooth);
    }
}
