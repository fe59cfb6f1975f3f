// Stand-in for SharpEXR's Half (SharpEXR is not served by any registry): the raw 16 bits of one
// half-float sample, kept as stored so callers can reinterpret or upload them unchanged.
namespace SharpEXR;

public readonly struct Half
{
    private readonly ushort bits;

    internal Half(ushort bits) => this.bits = bits;
}
