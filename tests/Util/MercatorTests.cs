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

    [Theory]
    [InlineData(13.405f, 52.52f)]
    [InlineData(-122.42f, 37.77f)]
    [InlineData(151.21f, -33.87f)]
    public void RoundTripKeepsTheCoordinate(float lon, float lat)
    {
        var back = new Vector2(lon, lat).LonLatToMercator().MercatorToLonLat();
        Assert.Equal(lon, back.X, 3);
        Assert.Equal(lat, back.Y, 3);
    }
}
