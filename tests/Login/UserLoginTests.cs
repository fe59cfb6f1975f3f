using LicenseServer;
using SkiaSharp;
using WorldCreator3;
using WorldCreator3.Settings;
using Xunit;

namespace Tests.Login;

/// <summary>
/// The user's data folder is pointed at a temporary folder through XDG_DATA_HOME, where .NET
/// finds LocalApplicationData on Linux.
/// </summary>
[Collection("User folder")]
public class UserLoginTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    /// <summary>
    /// This sets XDG_DATA_HOME for the whole process, so tests in the "User folder" collection must
    /// not run side by side. The old value is put back even when the test fails.
    /// </summary>
    private static void InTemporaryUserFolder(Action test)
    {
        var old = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        var dir = Directory.CreateTempSubdirectory().FullName;
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        try
        {
            test();
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Login answers through a callback that may come after it returns. The wait has a limit, so a
    /// missing answer fails the test instead of hanging it.
    /// </summary>
    private static (string message, bool success) LogIn(UserLogin login, string email, string password)
    {
        (string, bool) answer = default;
        using var answered = new ManualResetEventSlim();
        login.Login(email, password, (message, success) =>
        {
            answer = (message, success);
            answered.Set();
        });
        Assert.True(answered.Wait(Wait));
        return answer;
    }

    // The server's refusal and the refusals before connecting are shown through the login
    // screen (tests/UI/LoginScreenTests); here, the branch with no server listening.
    [Fact]
    public void AMissingServerFailsTheConnection()
    {
        // Port 0 lets the system pick a free port. Stopping the listener leaves nothing on that
        // port, so the connection is refused.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var login = new UserLogin { ServerPort = port };

        var (error, connected) = LogIn(login, "user@example.com", "secret");

        Assert.False(connected);
        Assert.Equal(WorldCreator3.Properties.Strings.Login_CouldNotConnect, error);
        Assert.False(login.LoggedIn);
    }

    [Fact]
    public void UserSavesAndLoadsItsSettingsAndRecentProjects() => InTemporaryUserFolder(() =>
    {
        var user = new User();
        user.Initialize();
        user.TargetFps = 30;
        user.Highlight = new SKColor(10, 20, 30, 40);
        user.TextureFolder = "textures";
        user.AddRecentProject("a.wc");
        user.AddRecentProject("b.wc");
        // Adding a.wc again moves it to the end instead of listing it twice, so the newest entry
        // is last.
        user.AddRecentProject("a.wc");
        user.Save();

        var loaded = new User();
        loaded.Load();

        Assert.Equal(30, loaded.TargetFps);
        Assert.Equal(new SKColor(10, 20, 30, 40), loaded.Highlight);
        Assert.Equal("textures", loaded.TextureFolder);
        Assert.Equal(["b.wc", "a.wc"], loaded.RecentProjects);
    });
}
