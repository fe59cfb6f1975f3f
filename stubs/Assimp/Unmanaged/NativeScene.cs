// Part of the AssimpNet stand-in (AssimpNet is not served by any registry): copies a managed Scene
// into libassimp's C structures (aiScene, aiNode, aiMesh, aiFace, aiMaterial; layout of assimp 5.2,
// as Debian's libassimp5 ships it) in unmanaged memory, freed again on Dispose.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Assimp.Unmanaged;

internal sealed unsafe class NativeScene : IDisposable
{
    private readonly List<nint> blocks = new();

    public NativeScene(Scene scene)
    {
        Pointer = Alloc<AiScene>(1);
        Pointer->RootNode = Build(scene.RootNode);
        Pointer->NumMeshes = (uint)scene.Meshes.Count;
        Pointer->Meshes = (AiMesh**)Alloc<nint>(scene.Meshes.Count);
        for (int i = 0; i < scene.Meshes.Count; i++)
            Pointer->Meshes[i] = Build(scene.Meshes[i]);
        Pointer->NumMaterials = (uint)scene.Materials.Count;
        Pointer->Materials = (AiMaterial**)Alloc<nint>(scene.Materials.Count);
        for (int i = 0; i < scene.Materials.Count; i++)
            Pointer->Materials[i] = Build(scene.Materials[i]);
    }

    public AiScene* Pointer { get; }

    public void Dispose()
    {
        foreach (nint block in blocks)
            NativeMemory.Free((void*)block);
        blocks.Clear();
    }

    private T* Alloc<T>(long count) where T : unmanaged
    {
        void* block = NativeMemory.AllocZeroed((nuint)(count * sizeof(T)));
        blocks.Add((nint)block);
        return (T*)block;
    }

    private T* Copy<T>(List<T> items) where T : unmanaged
    {
        T* target = Alloc<T>(items.Count);
        CollectionsMarshal.AsSpan(items).CopyTo(new Span<T>(target, items.Count));
        return target;
    }

    private static void SetString(AiString* target, string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
        int length = Math.Min(bytes.Length, AiString.MaxLength - 1);
        target->Length = (uint)length;
        bytes.AsSpan(0, length).CopyTo(new Span<byte>(target->Data, length));
    }

    private AiNode* Build(Node source)
    {
        AiNode* node = Alloc<AiNode>(1);
        SetString(&node->Name, source.Name);
        // Setting elements 0, 5, 10 and 15 gives the identity matrix. AssimpNet instead copies the
        // node's own Transform and its Children.
        for (int i = 0; i < 16; i += 5)
            node->Transformation[i] = 1;
        node->NumMeshes = (uint)source.MeshIndices.Count;
        node->Meshes = Alloc<uint>(source.MeshIndices.Count);
        for (int i = 0; i < source.MeshIndices.Count; i++)
            node->Meshes[i] = (uint)source.MeshIndices[i];
        return node;
    }

    private AiMesh* Build(Mesh source)
    {
        AiMesh* mesh = Alloc<AiMesh>(1);
        int count = source.Vertices.Count;
        SetString(&mesh->Name, source.Name);
        mesh->MaterialIndex = (uint)source.MaterialIndex;
        mesh->NumVertices = (uint)count;
        mesh->Vertices = Copy(source.Vertices);
        // Per-vertex channels are passed on only when they hold one entry per vertex.
        if (source.Normals.Count == count)
            mesh->Normals = Copy(source.Normals);
        for (int i = 0; i < Mesh.MaxChannels; i++)
        {
            if (count > 0 && source.TextureCoordinateChannels[i].Count == count)
            {
                mesh->TextureCoords[i] = (nint)Copy(source.TextureCoordinateChannels[i]);
                mesh->NumUVComponents[i] = (uint)source.UVComponentCount[i];
            }
            if (count > 0 && source.VertexColorChannels[i].Count == count)
                mesh->Colors[i] = (nint)Copy(source.VertexColorChannels[i]);
        }

        // All face indices share one block. The primitive types are those the faces really have.
        mesh->NumFaces = (uint)source.Faces.Count;
        mesh->Faces = Alloc<AiFace>(source.Faces.Count);
        uint* indices = Alloc<uint>(source.Faces.Sum(f => (long)f.Indices.Count));
        uint types = 0;
        for (int i = 0; i < source.Faces.Count; i++)
        {
            List<int> face = source.Faces[i].Indices;
            mesh->Faces[i].NumIndices = (uint)face.Count;
            mesh->Faces[i].Indices = indices;
            foreach (int index in face)
                *indices++ = (uint)index;
            types |= (uint)(face.Count > 3 ? PrimitiveType.Polygon : face.Count == 3 ? PrimitiveType.Triangle : face.Count == 2 ? PrimitiveType.Line : PrimitiveType.Point);
        }
        // AssimpNet writes Mesh.PrimitiveType as set. Here the face sizes decide, and the property
        // counts only for a mesh without faces.
        mesh->PrimitiveTypes = types != 0 ? types : (uint)source.PrimitiveType;
        return mesh;
    }

    private AiMaterial* Build(Material source)
    {
        AiMaterial* material = Alloc<AiMaterial>(1);
        material->NumProperties = material->NumAllocated = 2;
        material->Properties = (AiMaterialProperty**)Alloc<nint>(2);

        // A string property holds its length, its bytes and a terminating zero.
        byte[] name = Encoding.UTF8.GetBytes(source.Name ?? "");
        AiMaterialProperty* property = material->Properties[0] = Alloc<AiMaterialProperty>(1);
        SetString(&property->Key, "?mat.name");
        property->Type = 3;
        property->DataLength = (uint)name.Length + 5;
        property->Data = Alloc<byte>(name.Length + 5);
        *(uint*)property->Data = (uint)name.Length;
        name.CopyTo(new Span<byte>(property->Data + 4, name.Length));

        Color4D ambient = source.ColorAmbient;
        property = material->Properties[1] = Alloc<AiMaterialProperty>(1);
        SetString(&property->Key, "$clr.ambient");
        property->Type = 1;
        property->DataLength = (uint)sizeof(Color4D);
        property->Data = (byte*)Alloc<Color4D>(1);
        *(Color4D*)property->Data = ambient;
        return material;
    }
}

// The C structures, field for field; what the exporter does not use stays zero.
#pragma warning disable CS0649
internal unsafe struct AiString
{
    public const int MaxLength = 1024;
    public uint Length;
    public fixed byte Data[MaxLength];
}

[InlineArray(8)]
internal struct AiChannels
{
    private nint element;
}

internal unsafe struct AiNode
{
    public AiString Name;
    public fixed float Transformation[16];
    public AiNode* Parent;
    public uint NumChildren;
    public AiNode** Children;
    public uint NumMeshes;
    public uint* Meshes;
    public void* MetaData;
}

internal unsafe struct AiFace
{
    public uint NumIndices;
    public uint* Indices;
}

internal unsafe struct AiMesh
{
    public uint PrimitiveTypes;
    public uint NumVertices;
    public uint NumFaces;
    public Vector3D* Vertices;
    public Vector3D* Normals;
    public Vector3D* Tangents;
    public Vector3D* Bitangents;
    public AiChannels Colors;
    public AiChannels TextureCoords;
    public fixed uint NumUVComponents[8];
    public AiFace* Faces;
    public uint NumBones;
    public void** Bones;
    public uint MaterialIndex;
    public AiString Name;
    public uint NumAnimMeshes;
    public void** AnimMeshes;
    public uint Method;
    public fixed float AABB[6];
    public AiString** TextureCoordsNames;
}

internal unsafe struct AiMaterialProperty
{
    public AiString Key;
    public uint Semantic;
    public uint Index;
    public uint DataLength;
    public int Type; // 1 float, 3 string
    public byte* Data;
}

internal unsafe struct AiMaterial
{
    public AiMaterialProperty** Properties;
    public uint NumProperties;
    public uint NumAllocated;
}

internal unsafe struct AiScene
{
    public uint Flags;
    public AiNode* RootNode;
    public uint NumMeshes;
    public AiMesh** Meshes;
    public uint NumMaterials;
    public AiMaterial** Materials;
    public uint NumAnimations;
    public void** Animations;
    public uint NumTextures;
    public void** Textures;
    public uint NumLights;
    public void** Lights;
    public uint NumCameras;
    public void** Cameras;
    public void* MetaData;
    public AiString Name;
    public uint NumSkeletons;
    public void** Skeletons;
    public void* Private;
}
