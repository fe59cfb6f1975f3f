// Stand-in for AssimpNet's scene graph (AssimpNet is not served by any registry): the managed scene
// the mesh exporter fills, with only the members it uses. AssimpContext.ExportFile hands it to
// libassimp as a native aiScene.
namespace Assimp;

public class Scene
{
    public Node RootNode { get; set; }

    public List<Mesh> Meshes { get; } = new();

    public List<Material> Materials { get; } = new();
}

public class Node
{
    public Node(string name) => Name = name;

    public string Name { get; set; }

    public List<int> MeshIndices { get; } = new();
}

public class Material
{
    public string Name { get; set; }

    public Color4D ColorAmbient { get; set; }
}

public class Face
{
    public Face(int[] indices) => Indices = new List<int>(indices);

    public List<int> Indices { get; }
}

public class Mesh
{
    public const int MaxChannels = 8;

    public Mesh(string name, PrimitiveType primitiveType)
    {
        Name = name;
        PrimitiveType = primitiveType;
        for (int i = 0; i < MaxChannels; i++)
        {
            TextureCoordinateChannels[i] = new();
            VertexColorChannels[i] = new();
        }
    }

    public string Name { get; set; }

    public PrimitiveType PrimitiveType { get; set; }

    public int MaterialIndex { get; set; }

    public List<Vector3D> Vertices { get; } = new();

    public List<Vector3D> Normals { get; } = new();

    public List<Face> Faces { get; } = new();

    public List<Vector3D>[] TextureCoordinateChannels { get; } = new List<Vector3D>[MaxChannels];

    public List<Color4D>[] VertexColorChannels { get; } = new List<Color4D>[MaxChannels];

    public int[] UVComponentCount { get; } = new int[MaxChannels];
}
