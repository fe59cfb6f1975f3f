using Equ;
using Xunit;

namespace Tests.Interop;

public class MemberwiseEquatableTests
{
    // Shaped like the settings classes that derive from MemberwiseEquatable: auto-properties, a
    // field behind a property and a list.
    private class Shading : MemberwiseEquatable<Shading>
    {
        private bool gloss;
        public float Roughness { get; set; }
        public bool Gloss { get => gloss; set => gloss = value; }
        public List<float> Stops { get; set; } = new() { 0f, 1f };
    }

    [Fact]
    public void EqualUntilOneMemberChanges()
    {
        Shading a = new() { Roughness = 0.5f }, b = new() { Roughness = 0.5f };
        Assert.True(a == b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());

        b.Gloss = true;
        Assert.NotEqual(a, b);
        b.Gloss = false;
        b.Stops[1] = 0.75f;
        Assert.True(a != b);
    }
}
