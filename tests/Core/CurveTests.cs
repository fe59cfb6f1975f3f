using System.Numerics;
using WorldCreator3.Core.Types;
using Xunit;

namespace Tests.Core;

public class CurveTests
{
    private static unsafe float[] Pack(Curve curve)
    {
        // The filter packs into a block of 256 floats.
        var samples = new float[256];
        fixed (float* p = samples)
            curve.PackData(p);
        return samples;
    }

    [Fact]
    public void PackedSamplesRunThroughTheControlPoints()
    {
        var curve = new Curve();
        Assert.Equal(0.25f, curve.Get(0.25f), 4);

        // A double click in the editor inserts a point; the curve then passes through it.
        curve.Insert(new Vector2(0.5f, 0.8f));
        var samples = Pack(curve);

        Assert.Equal(0f, samples[0], 4);
        Assert.Equal(1f, samples[255], 4);
        Assert.Equal(0.8f, curve.Get(0.5f), 4);
        for (int i = 0; i < 256; i++)
            Assert.Equal(curve.Get(i / 255f), samples[i]);
    }

    [Fact]
    public void HandlesAreClampedAndTheCurveIsFlatOutsideItsPoints()
    {
        var curve = new Curve();
        curve.Insert(new Vector2(0.5f, 0.5f));
        // As the editor's delete key does: the curve keeps the end value beyond the last point.
        curve.ControlPoints.RemoveAt(2);
        Assert.Equal(0.5f, curve.Get(0.9f), 4);

        // A handle dragged past the next point is shortened along its direction.
        curve.ControlPoints[0].RightTangent = new Vector2(2f, 1f);
        curve.GetClampedValues(0, out var p0, out var p1, out var p2, out var p3);
        Assert.Equal(new Vector2(0f, 0f), p0);
        Assert.Equal(0.5f, p1.X, 4);
        Assert.Equal(0.25f, p1.Y, 4);
        Assert.Equal(new Vector2(0.5f, 0.5f), p3);
        Assert.InRange(curve.Get(0.25f), 0f, 0.5f);

        // A handle without X extent makes the segment a step, as the editor draws it.
        curve.ControlPoints[1].LeftTangent = new Vector2(0f, -0.2f);
        Assert.Equal(0f, curve.Get(0.49f));
        Assert.Equal(0.5f, curve.Get(0.5f));
    }

    [Fact]
    public void CloneAndSetCopyThePointsForUndo()
    {
        var curve = new Curve();
        var before = curve.Clone();
        curve.ControlPoints[1].Position = new Vector2(1f, 0.5f);
        Assert.Equal(1f, before.Get(1f));

        curve.Set(before);
        Assert.Equal(1f, curve.Get(1f));
        before.ControlPoints[1].Position = Vector2.Zero;
        Assert.Equal(1f, curve.Get(1f));
    }
}
