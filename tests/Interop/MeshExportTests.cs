using Assimp;
using Xunit;

namespace Tests.Interop;

public class MeshExportTests
{
    [Fact]
    public void TwoTrianglesExportToObjAndStl()
    {
        // Built the way MeshExportPipeline builds its grid, with the ids ExportInfoObj and
        // ExportInfoStl give.
        Scene scene = new() { RootNode = new Node("Root") };
        scene.Materials.Add(new Material { Name = "Material", ColorAmbient = new Color4D(0, 0, 0, 0) });
        Mesh mesh = new("Terrain", PrimitiveType.Polygon);
        foreach (Vector3D v in new[] { new Vector3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(1, 0, 1), new Vector3D(0, 1, 1) })
            mesh.Vertices.Add(v * 2);
        mesh.Faces.Add(new Face(new[] { 0, 1, 2 }));
        mesh.Faces.Add(new Face(new[] { 0, 2, 3 }));
        scene.Meshes.Add(mesh);
        scene.RootNode.MeshIndices.Add(0);

        string dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            using AssimpContext context = new();
            // If the export fails, the native library's error string becomes the assert message.
            Assert.True(context.ExportFile(scene, Path.Combine(dir, "m.obj"), "Obj", PostProcessSteps.Triangulate),
                Assimp.Unmanaged.AssimpLibrary.Instance.GetErrorString());
            Assert.True(context.ExportFile(scene, Path.Combine(dir, "m.stl"), "Stl", PostProcessSteps.None));
            // An unknown format id returns false instead of throwing.
            Assert.False(context.ExportFile(scene, Path.Combine(dir, "m.xyz"), "Xyz", PostProcessSteps.None));

            string[] obj = File.ReadAllLines(Path.Combine(dir, "m.obj"));
            // OBJ shares the four corners between the two faces.
            Assert.Equal(4, obj.Count(l => l.StartsWith("v ")));
            Assert.Equal(2, obj.Count(l => l.StartsWith("f ")));
            Assert.Contains("v 2 0 2", obj);
            string[] stl = File.ReadAllLines(Path.Combine(dir, "m.stl")).Select(l => l.Trim()).ToArray();
            Assert.Equal(2, stl.Count(l => l.StartsWith("facet normal")));
            // STL repeats each face's corners, so 2 facets give 2 × 3 = 6 vertex lines.
            Assert.Equal(6, stl.Count(l => l.StartsWith("vertex")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
