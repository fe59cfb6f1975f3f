using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Session;

[Collection("Session")]
public class QuitTests(SessionFixture session)
{
    [Fact]
    public void ClosingTheWindowBeforeLoginEndsRunAndSavesTheUser()
    {
        string settings = Path.Combine(session.VersionsFolder, "User.json");
        File.Delete(settings);

        // The close request arrives during a frame, as the window's events do.
        WC.DeferAction(WC.Window.Close);
        var run = Task.Run(WC.Run);

        Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
        Assert.True(File.Exists(settings));
    }
}
