// Stand-in for SharpEXR's Box2I attribute type (SharpEXR is not served by any registry): an
// inclusive integer rectangle, as the EXR dataWindow attribute stores it.
namespace SharpEXR.AttributeTypes;

public class Box2I
{
    public int XMin, YMin, XMax, YMax;

    public int Width => XMax - XMin + 1;

    public int Height => YMax - YMin + 1;
}
