// Stand-in for AssimpNet's value types and enums (AssimpNet is not served by any registry): the
// members the mesh exporter uses. Vector3D and Color4D keep assimp's native float layout, and the
// enum values are assimp's own flags, so both pass to libassimp unchanged.
namespace Assimp;

public struct Vector3D
{
    public float X, Y, Z;

    public Vector3D(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public void Normalize()
    {
        float length = MathF.Sqrt(X * X + Y * Y + Z * Z);
        if (length > 0)
            this = this * (1 / length);
    }

    public static Vector3D operator +(Vector3D a, Vector3D b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

    public static Vector3D operator *(Vector3D v, float s) => new(v.X * s, v.Y * s, v.Z * s);
}

public struct Color4D
{
    public float R, G, B, A;

    public Color4D(float r, float g, float b, float a)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }
}

public enum PrimitiveType
{
    Point = 0x1,
    Line = 0x2,
    Triangle = 0x4,
    Polygon = 0x8
}

[Flags]
public enum PostProcessSteps
{
    None = 0x0,
    CalculateTangentSpace = 0x1,
    Triangulate = 0x8
}
