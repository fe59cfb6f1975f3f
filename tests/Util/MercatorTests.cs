using System.Numerics;
using WorldCreator3.Util.Extensions;
using Xunit;

namespace Tests.Util;

public class MercatorTests
{
    [Fact]
    public void KnownPointsConvertBothWays()
    {
        // The map centre is the equator at the prime meridian; the top-left corner is the
        // north-west limit of Web Mercator.
        var centre = new Vector2(0.5f, 0.5f).MercatorToLonLat();
        Assert.Equal(0f, centre.X, 4);
        Assert.Equal(0f, centre.Y, 4);
        var corner = new Vector2(0f, 0f).MercatorToLonLat();
        Assert.Equal(-180f, corner.X, 3);
        Assert.Equal(85.0511f, corner.Y, 3);

        var m = new Vector2(180f, -85.0511f).LonLatToMercator();
        Assert.Equal(1f, m.X, 4);
        Assert.Equal(1f, m.Y, 4);
    }
}
