using System.Globalization;
using System.Reflection;
using SubstanceWrapper;
using Veldrid;
using WorldCreator3;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Export;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using Xunit;

namespace Tests.Export;

/// <summary>
/// Export runs of the project that the program opens, over the renderer stand-in: the convert
/// passes compute nothing, so the files hold what the textures hold.
/// </summary>
public class ExportRunTests : IDisposable
{
    private const string Waiting = "Properties.New and Generator.Initialize don't run headless yet: MaskEditor's constant buffers, "
        + "WorldCreator.ContentManager, Biome.Map, TextureSettings.GradientInfo and TerrainBase's size are never set";

    /// <summary>
    /// A new project and its generator, opened in WorldCreator.Initialize's order.
    /// </summary>
    private static readonly Lazy<WCProperties> project = new(() =>
    {
        _ = ExportSetup.Renderer;
        WCProperties properties = new();
        Set(nameof(WorldCreator3.WorldCreator.Properties), properties);
        WorldCreator3.Generating.Export.Export.Initialize();
        typeof(WorldCreator3.WorldCreator).GetField("sceneView", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, new SceneView());
        Substance.Initialize();
        properties.New();
        Generator generator = new();
        Set(nameof(WorldCreator3.WorldCreator.Generator), generator);
        generator.Initialize();
        return properties;
    });

    private static void Set(string property, object value)
        => typeof(WorldCreator3.WorldCreator).GetProperty(property)!.SetValue(null, value);

    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly WorldCreator3.Generating.Export.Export export;
    private readonly Texture heightMap;

    public ExportRunTests()
    {
        export = project.Value.Export;
        export.ExportFolder = dir;
        heightMap = WorldCreator3.WorldCreator.Generator.FinalHeightMap;
    }

    public void Dispose()
    {
        export.Area = new RectF(0, 0, 1, 1);
        Directory.Delete(dir, true);
    }

    private void Finish() => Assert.True(SpinWait.SpinUntil(() => export.ProgressHandler.Finished, 10000));

    [Fact(Skip = Waiting)]
    public void ExportAllWritesTheIncludedPipelinesUnderTheirNames()
    {
        SplatmapExportPipeline splat = new() { Enabled = true, NamingConvention = "splat_%idx%%Format%" };
        ExportPreset preset = new() { Name = "Test" };
        preset.ExportPipelines.Add(new HeightmapExportPipeline { Enabled = true, NamingConvention = "height_%Width%x%Height%%Format%", Format = new ExportInfoRaw { BitDepth = RawBitDepth.Int16 } });
        preset.ExportPipelines.Add(new NormalMapExportPipeline { NamingConvention = "normal%Format%" });
        preset.ExportPipelines.Add(splat);
        export.SelectedPreset = preset;
        export.Area = new RectF(0, 0, 0.5f, 0.25f);

        export.ExportPreset();
        Finish();

        // The normal map is not included; the height map's name carries the size of the area.
        int w = (int)heightMap.Width / 2, h = (int)heightMap.Height / 4;
        string[] expected = Enumerable.Range(0, splat.ExportItemCount).Select(i => $"splat_{i}.png").Prepend($"height_{w}x{h}.raw").ToArray();
        Assert.Equal(expected, Directory.GetFiles(dir).Select(Path.GetFileName).Order().ToArray());
        Assert.Equal(w * h * 2, new FileInfo(Path.Combine(dir, expected[0])).Length);
    }

    [Fact(Skip = Waiting)]
    public void MeshExportWritesTheHeightsAsAnObjGrid()
    {
        // Each height is its column over the width; the GPU computes nothing for the mesh.
        uint width = heightMap.Width;
        float[] heights = Enumerable.Range(0, (int)(width * heightMap.Height)).Select(i => i % width / (float)width).ToArray();
        WorldCreator3.WorldCreator.Renderer.Graphics.UpdateTexture(heightMap, heights, 0, 0, 0, width, heightMap.Height, 1, 0, 0);
        // A 3x3 corner, normalized: vertices are half a unit apart.
        export.Area = new RectF(0, 0, 3f / width, 3f / heightMap.Height);

        export.ExportElement(new MeshExportPipeline { Format = new ExportInfoObj(), NamingConvention = "terrain%Format%", Normalize = true });
        Finish();

        string[] obj = File.ReadAllLines(Path.Combine(dir, "terrain.obj"));
        float[][] vertices = obj.Where(l => l.StartsWith("v ")).Select(l => l[2..].Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        Assert.Equal(9, vertices.Length);
        Assert.Equal(4, obj.Count(l => l.StartsWith("f ")));
        // The area is read transposed, from the far columns: vertex x 0, 0.5, 1 takes column
        // width - 3, - 2, - 1.
        TerrainBase terrain = WorldCreator3.WorldCreator.Properties.TerrainBase;
        float heightScale = terrain.GetHeightScale() * terrain.PrecisionToFactor(terrain.Precision);
        foreach (float[] v in vertices)
            Assert.Equal((width - 3 + v[0] * 2) / width * heightScale * 0.5f, v[1], 3);
    }
}
