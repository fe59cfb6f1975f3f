using SubstanceWrapper;
using Xunit;

namespace Tests.SubstanceWrapper;

// One class: Substance is static, so these tests must not run in parallel.
public class SubstanceTests
{
    /// <summary>
    /// One graph with two inputs, tiles (Int) first and tint (Float3) last, and one output. The
    /// tests rely on First and Last for this order.
    /// </summary>
    private const string Package =
        "<package><graph>" +
        "<input identifier=\"tiles\" label=\"Tiles\" type=\"Int\" value=\"1\" min=\"1\" max=\"8\" step=\"1\" widget=\"Slider\" />" +
        "<input identifier=\"tint\" label=\"Tint\" type=\"Float3\" value=\"1 1 1\" widget=\"ColorPicker\" />" +
        "<output identifier=\"basecolor\" label=\"Base Color\" use=\"BASE_COLOR\" />" +
        "</graph></package>";

    /// <summary>
    /// The constructor runs before each test, so Substance is initialized for every one.
    /// </summary>
    public SubstanceTests() => Substance.Initialize();

    private static SubstancePackage LoadFile(string text)
    {
        // A unique name keeps files apart, and the file is deleted even if Load throws.
        string path = Path.Combine(Path.GetTempPath(), $"substance-{Guid.NewGuid():N}.pkg");
        File.WriteAllText(path, text);
        try { return Substance.Load(File.ReadAllBytes(path)); }
        finally { File.Delete(path); }
    }

    [Fact]
    public void LoadRenderUnloadRunsThroughWithoutPretendedOutput()
    {
        SubstancePackage package = LoadFile(Package);
        GraphInstance graph = Assert.Single(package.GetInstances());
        var computed = new List<OutputInstance>();
        // Every output reported as computed is collected, and the list is expected to stay empty.
        Substance.RegisterCallback(computed.Add);
        OutputInstance output = Assert.Single(graph.GetOutputs());
        Assert.Equal(SubstanceChannelUse.BASE_COLOR, output.GetChannelUse());
        output.SetEnabled(true);
        output.OverrideFormat(SubstanceFormat.R8G8B8A8Srgb);
        var tiles = (InputInstanceNumericalInt)graph.GetInputs().First();
        Assert.True(tiles.AltersActiveOutput());
        Assert.Equal(InputWidget.Slider, tiles.GetWidgetType());
        tiles.SetValue(3);

        // Each Render call returns a different value.
        Assert.NotEqual(Substance.Render(graph), Substance.Render(graph));
        Substance.Cancel();
        // After Cancel the output has no result: no data and a size of 0 x 0.
        output.GetResult(out byte[] data, out int width, out int height, out _, out _);

        Assert.Empty(computed);
        Assert.Null(data);
        Assert.Equal((0, 0), (width, height));
        Substance.Unload(package);
        // An unloaded package can no longer be found by its id.
        Assert.Null(Substance.GetFromPackageId(package.GetPackageId()));
    }

    [Fact]
    public void SavedPresetResetsTheGraphToTheSavedValues()
    {
        GraphInstance graph = LoadFile(Package).GetInstances().Single();
        var tiles = (InputInstanceNumericalInt)graph.GetInputs().First();
        var tint = (InputInstanceNumericalFloat3)graph.GetInputs().Last();
        tiles.SetValue(5);
        // The saved preset holds tiles = 5 and tint at its default of 1 1 1.
        string saved = graph.SavePreset();
        tiles.SetValue(2);
        tint.SetValue(0.5f, 0.25f, 0f);

        using Preset preset = Preset.ParsePreset(saved);
        // Reset undoes both later changes: tiles goes back to 5 and tint to 1, 1, 1.
        preset.Reset(graph);

        tiles.GetValue(out int count);
        tint.GetValue(out float r, out float g, out float b);
        Assert.Equal(5, count);
        Assert.Equal((1f, 1f, 1f), (r, g, b));
        // Empty and null text both parse to null, not to an empty preset.
        Assert.Null(Preset.ParsePreset(""));
        Assert.Null(Preset.ParsePreset(null));
    }
}
