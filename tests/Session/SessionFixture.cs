using Xunit;

namespace Tests.Session;

/// <summary>
/// The program started once per test process, as Program.Main starts it: WorldCreator.Initialize,
/// with the user's data folder and its temporary files in a temporary folder (XDG_DATA_HOME, where
/// .NET finds LocalApplicationData on Linux, and TMPDIR). Initialize keeps its state in statics, so every test that needs
/// the started program joins the "Session" collection, which runs alone.
/// </summary>
public sealed class SessionFixture : IDisposable
{
    public string UserFolder { get; } = Directory.CreateTempSubdirectory().FullName;

    public string VersionsFolder => Path.Combine(UserFolder, "WorldCreator", "Versions");

    public SessionFixture()
    {
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", UserFolder);
        System.Environment.SetEnvironmentVariable("TMPDIR", UserFolder);
        WorldCreator3.WorldCreator.Initialize();
    }

    public void Dispose() => Directory.Delete(UserFolder, true);
}

[CollectionDefinition("Session", DisableParallelization = true)]
public class SessionCollection : ICollectionFixture<SessionFixture> { }
