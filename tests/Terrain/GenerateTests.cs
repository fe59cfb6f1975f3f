using WorldCreator3.Settings;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Terrain;

[Collection("Session")]
public class GenerateTests(Tests.Session.SessionFixture session, Xunit.Abstractions.ITestOutputHelper o)
{
    [Fact]
    public void AFullChangeGeneratesToTheEnd()
    {
        var log = Path.Combine(session.VersionsFolder, "log.txt");
        long len = new FileInfo(log).Length;
        WC.NewProject(true);
        var progress = new List<float>();
        int frames = 0;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        do
        {
            WC.Update();
            if (WC.CurrentProgress != null) progress.Add(WC.CurrentProgress.Current);
        } while (WC.IsGenerating && ++frames < 1000);
        o.WriteLine(sw.ElapsedMilliseconds + "ms " + string.Join(",", progress));
        o.WriteLine(WC.Generator.FinalHeightMap.Width + " " + WC.User.PerformanceTimeScale);
        Assert.False(WC.IsGenerating);
        o.WriteLine(frames + " " + File.ReadAllText(log).Substring((int)len));
    }
}
