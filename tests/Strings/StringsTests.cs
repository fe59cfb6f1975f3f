using Xunit;

namespace Tests.Strings;

public class StringsTests
{
    [Fact]
    public void PlainKeyPropertyReturnsItsResourceValue()
    {
        Assert.Equal("Enum_Compression_Fastest", WorldCreator3.Properties.Strings.Enum_Compression_Fastest);
    }

    [Fact]
    public void KeyFromHiddenStringTableReturnsNoTextWithoutThrowing()
    {
        Assert.Null(WorldCreator3.Properties.Strings.Abbreviation_East);
    }
}
