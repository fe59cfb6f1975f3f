using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Session;

[Collection("Session")]
public class QuitTests(SessionFixture session)
{
    [Fact]
    public async Task ClosingTheWindowBeforeLoginEndsRunSavesTheUserAndClearsTheTempFiles()
    {
        string settings = Path.Combine(session.VersionsFolder, "User.json");
        string temp = Path.Combine(Path.GetTempPath(), "worldcreator");
        // The settings file is deleted first, so finding it afterwards shows that Run wrote it.
        File.Delete(settings);
        Directory.CreateDirectory(temp);

        // The close request arrives during a frame, as the window's events do.
        WC.DeferAction(WC.Window.Close);
        // The time limit makes a Run that never returns fail the test instead of hanging it.
        await Task.Run(WC.Run).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(File.Exists(settings));
        Assert.False(Directory.Exists(temp));
    }
}
