using System.Diagnostics;
using Xunit;

namespace Tests.Session;

/// <summary>
/// The crash path ends the process, so it runs in the program itself, started as a child process
/// with its user folder in a temporary folder.
/// </summary>
public class CrashTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void AFailedStartIsLoggedAndTheProjectSavedBesideTheVersionsFolder()
    {
        // A damaged settings file makes the start fail at User.Load, once the project exists.
        string versions = Path.Combine(dir, "WorldCreator", "Versions");
        Directory.CreateDirectory(versions);
        File.WriteAllText(Path.Combine(versions, "User.json"), "{ damaged");

        var start = new ProcessStartInfo(System.Environment.ProcessPath!, Path.Combine(AppContext.BaseDirectory, "CrashReporter.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["XDG_DATA_HOME"] = dir;
        // No desktop opener can be found, so the report is not opened on screen; that last step
        // fails and ends the child.
        start.Environment["PATH"] = "";
        using (var child = Process.Start(start)!)
        {
            child.StandardOutput.ReadToEnd();
            child.StandardError.ReadToEnd();
            Assert.True(child.WaitForExit(60000));
        }

        string log = File.ReadAllText(Path.Combine(versions, "log.txt"));
        Assert.Contains("--- Undo actions ---", log);
        string take = Assert.Single(Directory.GetFiles(Path.Combine(dir, "WorldCreator"), "WorldCreatorSave_*.take"));
        Assert.Contains("Failsaved project at " + take, log);
        Assert.Contains("RootBiome", File.ReadAllText(take));
    }
}
