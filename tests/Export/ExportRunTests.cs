using System.Globalization;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Tests.Tools;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Export;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Export;

/// <summary>
/// Export runs of the started program's project, through the export tab's calls (Export All,
/// Export Selected, a single item). The project gets a 128 x 64 m terrain, as a loaded project
/// carries its size, and is generated. Over the renderer stand-in the convert passes
/// compute nothing: the texture files hold blank pixels, the mesh holds the uploaded heights.
/// </summary>
[Collection("Session")]
public class ExportRunTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly WorldCreator3.Generating.Export.Export export = WC.Properties.Export;
    private readonly ExportPreset preset;
    private readonly Texture heightMap;

    public ExportRunTests()
    {
        preset = export.SelectedPreset;
        export.ExportFolder = dir;
        TerrainBase terrain = WC.Properties.TerrainBase;
        terrain.TerrainWidth = 128;
        terrain.TerrainHeight = 64;
        WC.Generator.Generate();
        heightMap = WC.Generator.FinalHeightMap;
    }

    public void Dispose()
    {
        export.SelectedPreset = preset;
        export.Area = new RectF(0, 0, 1, 1);
        Directory.Delete(dir, true);
    }

    private void Finish() => Assert.True(SpinWait.SpinUntil(() => export.ProgressHandler.Finished, 10000));

    /// <summary>
    /// The export tab as the user works it: opened, it lists the project's preset and the preset's
    /// pipelines; the preset picked from its list, a pipeline tapped in the element list, its format
    /// chosen with the format picker (whose settings block follows at once), then Export All; a
    /// row's Save answered with a name without extension writes it with the format's extension.
    /// </summary>
    [Fact]
    public void TheExportTabPicksAPresetAndAPipelineWhoseFormatIsChangedAndExportAllWritesItsFiles()
    {
        using var _ = Ui.BehindLogin();
        Control root = Ui.Canvas.GetRoot(UILayer.Default);
        Control[] Rows() => root.FindControls(c => c.TemplateControl == "ExportListItem").ToArray();
        void Open(string tab) => Ui.Raise(root.FindControl(c => c.Name == "tab" && c[0].Text == tab), nameof(Control.OnMouseDown));
        Open(WorldCreator3.Properties.Strings.MenuCategory_Export);
        Assert.Equal(preset.ExportPipelines, Rows().Select(r => r.GetFirstDataFunction().GetObject()));

        ExportPreset chosen = null;
        export.OnPresetSelected += p => chosen = p;
        Ui.Raise(root.FindControl(c => c.TemplateControl == "ExportPresetItem"), nameof(Control.OnMouseDown));
        Assert.Same(preset, chosen);
        IExportPipeline height = preset.ExportPipelines.OfType<HeightmapExportPipeline>().Single();
        Ui.Tap(Rows()[preset.ExportPipelines.IndexOf(height)].FindControl(c => c.Name == "Selection"));
        Assert.Same(height, preset.SelectedPipeline);
        // A tapped row opens nothing over the tab, so the format picker beneath takes its taps.
        Assert.Empty(Ui.Canvas.GetRoot(UILayer.Overlay));
        Control picker = root.FindControl(c => c.Name == "ImageSaveSettings");
        Ui.Tap(picker.FindControl(c => c.Name == "Background"));
        Ui.Tap(Ui.Canvas.GetRoot(UILayer.Overlay).FindControl(c => c.Text == "PNG"));
        Assert.IsType<ExportInfoPng>(height.Format);
        Assert.Equal("PNG", picker.FindControl(c => c.Name == "Selection").Text);
        Assert.NotNull(root.FindControl(c => c.Name == nameof(ExportInfoPng.Is16Bit)));

        Ui.Click(root.FindControl(c => c.Text == WorldCreator3.Properties.Strings.Button_Export_ExportAll));
        Finish();

        // The included pipelines (the height and splat maps), the height map as PNG.
        string[] expected = preset.ExportPipelines.Where(p => p.Enabled).SelectMany(p => Enumerable.Range(0, p.ExportItemCount).Select(i => p.GetFileName((uint)i))).ToArray();
        Assert.EndsWith(".png", height.GetFileName(0));
        Assert.Equal(expected.Order(), Directory.GetFiles(dir).Select(Path.GetFileName).Order());
        // A splat map of one layer has no other layer to preview.
        IExportPipeline splat = preset.ExportPipelines.OfType<SplatmapExportPipeline>().Single();
        Ui.Raise(Rows()[preset.ExportPipelines.IndexOf(splat)], nameof(Control.OnMouseDown));
        Assert.False(root.FindControl(c => c.Name == "settingscontrol" + nameof(SplatmapExportPipeline.PreviewLayer)).Enabled);
        using (Ui.AnswerFileDialogs(Path.Combine(dir, "single", "splat_single")))
            Ui.Tap(Rows()[preset.ExportPipelines.IndexOf(splat)].FindControl(c => c.Name == "Save"));
        Finish();
        Assert.Equal(["splat_single" + splat.Format.Extension], Directory.GetFiles(Path.Combine(dir, "single")).Select(Path.GetFileName));
        // The biomes tab again, for the other tests.
        Open(WorldCreator3.Properties.Strings.MenuCategory_Biomes);
    }

    [Fact]
    public void ExportAllWritesTheIncludedPipelinesUnderTheirNames()
    {
        // The splat map as RAW of one channel, as its format list offers it: one layer a file.
        SplatmapExportPipeline splat = new() { Enabled = true, NamingConvention = "splat_%idx%%Format%", Format = new ExportInfoRaw { Channels = ExportChannels.R } };
        uint layers = WC.Generator.Weightmap.Target.ArrayLayers;
        Assert.Equal((int)layers, splat.ExportItemCount);
        ExportPreset preset = new() { Name = "Test" };
        preset.ExportPipelines.Add(new HeightmapExportPipeline { Enabled = true, NamingConvention = "%ToString%_%Width%x%Height%%Format%", Format = new ExportInfoRaw { BitDepth = RawBitDepth.Int16 } });
        preset.ExportPipelines.Add(new NormalMapExportPipeline { NamingConvention = "normal%Format%" });
        preset.ExportPipelines.Add(splat);
        export.SelectedPreset = preset;
        export.Area = new RectF(0, 0, 0.5f, 0.25f);

        export.ExportPreset();
        Finish();

        // The normal map is not included; the height map's name carries its own name and the size
        // of the area.
        int w = (int)heightMap.Width / 2, h = (int)heightMap.Height / 4;
        string[] expected = Enumerable.Range(0, (int)layers).Select(i => $"splat_{i}.raw").Prepend($"Height Map_{w}x{h}.raw").ToArray();
        Assert.Equal(expected, Directory.GetFiles(dir).Select(Path.GetFileName).Order().ToArray());
        Assert.Equal(w * h * 2, new FileInfo(Path.Combine(dir, expected[0])).Length);
        Assert.All(expected.Skip(1), f => Assert.Equal(w * h, new FileInfo(Path.Combine(dir, f)).Length));
    }

    [Fact]
    public void AFolderThatCannotBeMadeIsReportedAndTheNextExportWrites()
    {
        // sysfs makes no folders, not even for root: the run is refused as an unwritable file is.
        IExportPipeline height = preset.ExportPipelines.OfType<HeightmapExportPipeline>().Single();
        using FileStream log = new(WorldCreator3.Util.Logger.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        log.Position = log.Length;
        export.ExportFolder = "/sys/x";
        export.ExportElement(height);
        Assert.True(export.ProgressHandler.Finished);
        Assert.Contains(string.Format(WorldCreator3.Properties.Strings.Error_OpenFileWriting, "/sys/x"), new StreamReader(log).ReadToEnd());

        export.ExportFolder = dir;
        export.ExportElement(height);
        Finish();
        Assert.Equal(height.GetFileName(0), Path.GetFileName(Assert.Single(Directory.GetFiles(dir))));
    }

    [Fact]
    public void AFileThatCannotBeWrittenIsReportedByExportSelectedAndBySave()
    {
        // A folder stands where the height map's file would go: the file can't be opened.
        IExportPipeline height = preset.ExportPipelines.OfType<HeightmapExportPipeline>().Single();
        string path = Path.Combine(dir, height.GetFileName(0));
        Directory.CreateDirectory(path);
        using FileStream log = new(WorldCreator3.Util.Logger.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        log.Position = log.Length;
        using StreamReader reader = new(log);
        string report = string.Format(WorldCreator3.Properties.Strings.Error_OpenFileWriting, path);

        export.ExportElement(height);
        Finish();
        Assert.Contains(report, reader.ReadToEnd());

        export.ExportSingle(height, path);
        Finish();
        Assert.Contains(report, reader.ReadToEnd());
    }

    [Fact]
    public void ExportSelectedWritesTheHeightsAsAnObjGrid()
    {
        // Each cell's height is its index over 256; the GPU computes nothing for the mesh.
        uint width = heightMap.Width;
        float[] heights = Enumerable.Range(0, (int)(width * heightMap.Height)).Select(i => i / 256f).ToArray();
        WC.Renderer.Graphics.UpdateTexture(heightMap, heights, 0, 0, 0, width, heightMap.Height, 1, 0, 0);
        // A 4 x 2 corner of the 128 x 64 map, normalized: vertices are a third of a unit apart.
        export.Area = new RectF(0, 0, 4f / width, 2f / heightMap.Height);

        export.ExportElement(new MeshExportPipeline { Format = new ExportInfoObj(), NamingConvention = "terrain%Format%", Normalize = true, IncludeTexcoords = true });
        Finish();

        string[] obj = File.ReadAllLines(Path.Combine(dir, "terrain.obj"));
        float[][] Numbers(string start) => obj.Where(l => l.StartsWith(start)).Select(l => l[start.Length..].Trim().Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        float[][] vertices = Numbers("v ");
        Assert.Equal(3, obj.Count(l => l.StartsWith("f ")));
        // Four columns by two rows, each vertex with the height of its own cell.
        (int, int)[] cells = vertices.Select(v => ((int)MathF.Round(v[0] * 3), (int)MathF.Round(v[2] * 3))).ToArray();
        Assert.Equal(Enumerable.Range(0, 8).Select(i => (i % 4, i / 4)).Order(), cells.Order());
        TerrainBase terrain = WC.Properties.TerrainBase;
        float heightScale = terrain.GetHeightScale() * terrain.PrecisionToFactor(terrain.Precision);
        foreach ((float[] v, (int x, int y)) in vertices.Zip(cells))
            Assert.Equal(heights[y * width + x] * heightScale / 3, v[1], 3);
        // Each face corner's texture coordinate follows its vertex: u = x / 3 across, v = y / 1 down.
        float[][] texcoords = Numbers("vt ");
        foreach (string[] corner in obj.Where(l => l.StartsWith("f ")).SelectMany(l => l[2..].Trim().Split(' ')).Select(c => c.Split('/')))
        {
            float[] v = vertices[int.Parse(corner[0]) - 1], uv = texcoords[int.Parse(corner[1]) - 1];
            Assert.Equal(v[0], uv[0], 3);
            Assert.Equal(v[2] * 3, uv[1], 3);
        }
    }

    [Fact]
    public void ExportSingleWritesThePreviewedItemToTheChosenPath()
    {
        SplatmapExportPipeline splat = new() { Format = new ExportInfoPng { Transparency = true } };
        splat.PreviewLayer = splat.ExportItemCount - 1;
        export.Area = new RectF(0, 0, 0.25f, 0.5f);
        string path = Path.Combine(dir, "chosen", "splat.png");

        export.ExportSingle(splat, path);
        Finish();

        // One file, at the chosen path in a folder made for it.
        Assert.Equal(path, Assert.Single(Directory.GetFiles(dir, "*", SearchOption.AllDirectories)));
        using Image<Rgba32> image = Image.Load<Rgba32>(path);
        Assert.Equal((heightMap.Width / 4, heightMap.Height / 2), ((uint)image.Width, (uint)image.Height));
    }

    /// <summary>
    /// A 3x3 corner (9 vertices, 4 quads) in each format the mesh pipeline offers, picked from its
    /// list by name; FBX is FBXAscii with Binary set. The library writes each; the
    /// text formats show their 9 vertices (STL as 8 triangles).
    /// </summary>
    [Theory]
    [InlineData("Obj", "# File produced by Open Asset Import Library", "v ", 9)]
    [InlineData("Stl", "solid ", "vertex ", 24)]
    [InlineData("FBXAscii", "; FBX 7", "Vertices: *27 {", 1)]
    [InlineData("FBX", "Kaydara FBX Binary", null, 0)]
    [InlineData("Collada", "<?xml", "<accessor count=\"9\"", 1)]
    [InlineData("Gltf2", "{", "\"count\": 9,", 1)]
    public void MeshExportWritesEachFormat(string id, string start, string vertexLine, int count)
    {
        export.Area = new RectF(0, 0, 3f / heightMap.Width, 3f / heightMap.Height);
        MeshExportPipeline mesh = new();
        mesh.Format = mesh.ExportInfos.Single(i => i.ToString() == (id == "FBX" ? "FBXAscii" : id));
        if (mesh.Format is ExportInfoFbx fbx)
            fbx.Binary = id == "FBX";
        Assert.Equal(id, ((IMeshExportInfo)mesh.Format).ExportID);
        Assert.StartsWith(((IMeshExportInfo)mesh.Format).FileFormat.ToString(), id, StringComparison.OrdinalIgnoreCase);
        string path = Path.Combine(dir, "terrain" + mesh.Format.Extension);

        export.ExportSingle(mesh, path);
        Finish();

        string text = File.ReadAllText(path);
        Assert.StartsWith(start, text);
        if (vertexLine != null)
            Assert.Equal(count, text.Split('\n').Count(l => l.Trim().StartsWith(vertexLine)));
    }
}
