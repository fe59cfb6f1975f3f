using WorldCreator3.Settings;
using WorldCreator3.UI;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Terrain;

/// <summary>
/// Generating through the program's frame loop: a change the generator listens for, then frames
/// until the generator has stepped to its end. Its passes compute nothing on the renderer
/// stand-in; its own code runs through.
/// </summary>
[Collection("Session")]
public class GenerateTests(Tests.Session.SessionFixture session)
{
    /// <summary>
    /// The errors logged after the given length of the log, but for the shaders, which are not
    /// shipped.
    /// </summary>
    internal static string[] ErrorsSince(Tests.Session.SessionFixture session, long length)
    {
        using var log = new FileStream(Path.Combine(session.VersionsFolder, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        log.Position = length;
        return new StreamReader(log).ReadToEnd().Split('\n').Where(l => l.Contains("\tError\t") && !l.Contains("Could not load:")).ToArray();
    }

    internal static long LogLength(Tests.Session.SessionFixture session) => new FileInfo(Path.Combine(session.VersionsFolder, "log.txt")).Length;

    [Fact]
    public void ANewPrecisionRegeneratesTheTerrainAtItsResolutionToTheEnd()
    {
        WC.NewProject(true);
        Control precision = WC.UIManager.Canvases[0].GetRoot(UILayer.Default)
            .FindControl(c => c.DataObjectFunc is UIPropertyInfo p && p.ControlAttribute?.MemberName == nameof(TerrainBase.Precision));
        long logged = LogLength(session);

        // The precision's control raises ForceGenerate | AllChanged.
        precision.DataObjectFunc.SetData(PrecisionEnum.Meter_2, true);
        int frames = 0;
        do WC.Update();
        while (WC.IsGenerating && ++frames < 100);

        Assert.False(WC.IsGenerating);
        Assert.False(WC.IsGeneratingTerrain);
        Assert.Equal((512u, 512u), (WC.Generator.FinalHeightMap.Width, WC.Generator.FinalHeightMap.Height));
        Assert.Empty(ErrorsSince(session, logged));
    }

    [Fact]
    public void SeamlessTilingKeepsAnUntiledCopyFromItsFirstGenerate()
    {
        WC.NewProject(true);
        Control seamlessX = WC.UIManager.Canvases[0].GetRoot(UILayer.Default)
            .FindControl(c => c.DataObjectFunc is UIPropertyInfo p && p.ControlAttribute?.MemberName == nameof(TerrainBase.SeamlessX));

        // Seamless X's control raises BaseShapeChanged, which regenerates the terrain.
        seamlessX.DataObjectFunc.SetData(true, true);
        int frames = 0;
        do WC.Update();
        while (WC.IsGenerating && ++frames < 100);

        Assert.False(WC.IsGenerating);
        Assert.NotSame(WC.Generator.FinalHeightMap, WC.Generator.FinalHeightMapNoTiling);
    }
}
