using App.Login;
using WorldCreator3.UI;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Session;

[Collection("Session")]
public class StartTests(SessionFixture session)
{
    [Fact]
    public void TheProgramStartsOnTheLoginScreenAndDrawsItsFrames()
    {
        // Initialize ran in the fixture: it asked for the licence and showed the login screen,
        // with the scene off behind it.
        Assert.IsType<LoginScreen>(Assert.Single(WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog)));
        Assert.False(WC.SceneEnabled);
        Assert.False(WC.Login.LoggedIn);
        Assert.True(File.Exists(Path.Combine(session.VersionsFolder, "log.txt")));

        long frame = WC.FrameIndex;
        for (int i = 0; i < 3; i++)
            WC.Update();

        Assert.Equal(frame + 3, WC.FrameIndex);
        // Skia drew the login screen into the bytes of the main render target: more than the
        // opaque black that each frame starts from.
        var mapped = WC.Graphics.Map(WC.Renderer.MainRenderTexture, Veldrid.MapMode.Read);
        uint[] pixels;
        unsafe { pixels = new ReadOnlySpan<uint>((void*)mapped.Data, (int)mapped.SizeInBytes / 4).ToArray(); }
        Assert.Contains(pixels, p => (p & 0xFFFFFF) != 0);
    }
}
