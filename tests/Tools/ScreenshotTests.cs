using Newtonsoft.Json.Linq;
using SkiaSharp;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Tools;

/// <summary>
/// Screenshots through the program's key input: the key events go into SDL's queue, which the
/// window's PumpEvents hands to the frame's InputManager.
/// </summary>
[Collection("Session")]
public class ScreenshotTests
{
    [Fact]
    public void F11SavesTheFrameWithItsUiInAnImageOfTheRenderTargetsSize()
    {
        using var _ = Ui.BehindLogin();
        WC.User.TransparentBackground = true;
        string folder = WorldCreator3.User.GlobalUserDir;
        // Files left from earlier runs are set aside, so the one new file is the one this press
        // wrote.
        string[] before = Directory.GetFiles(folder, "WorldCreator-*.png");
        // A frame first, so the render target holds the frame the saved image is compared with.
        WC.Update();

        Ui.Press(SDL_Keycode.SDLK_F11);

        // Assert.Single fails if the press wrote no file or more than one.
        string file = Assert.Single(Directory.GetFiles(folder, "WorldCreator-*.png").Except(before));
        using SKBitmap image = SKBitmap.Decode(file);
        Texture target = WC.Renderer.MainRenderTexture;
        Assert.Equal((int)target.Width, image.Width);
        Assert.Equal((int)target.Height, image.Height);
        MappedResource mapped = WC.Graphics.Map(target, MapMode.Read);
        byte[] frame = new byte[mapped.SizeInBytes];
        System.Runtime.InteropServices.Marshal.Copy(mapped.Data, frame, 0, frame.Length);
        // The texture is unmapped before any later frame uses it.
        WC.Graphics.Unmap(target);
        using SKBitmap rgba = image.Copy(SKColorType.Rgba8888);
        Assert.Equal(frame, rgba.Bytes);
    }

    [Fact]
    public void F12AndTheToolbarSaveTheSceneAndASavedProjectKeepsItsThumbnail()
    {
        using var _ = Ui.BehindLogin();
        WC.NewProject(true);
        WC.User.TransparentBackground = false;
        // As the start menu, taken off after a login, turns it on: the scene renders each frame.
        WC.SceneEnabled = true;
        try
        {
            string folder = WorldCreator3.User.GlobalUserDir;
            string[] before = Directory.GetFiles(folder, "WorldCreator-*.jpg");
            WC.Update();

            Ui.Press(SDL_Keycode.SDLK_F12);
            string f12 = Assert.Single(Directory.GetFiles(folder, "WorldCreator-*.jpg").Except(before));
            Ui.Click(Ui.Canvas.GetRoot(UILayer.Default).FindControl(c => c.Name == "settingscontrol" + nameof(Toolbar.Screenshot)));
            // Leaving out both the earlier files and the F12 file leaves only the file the toolbar
            // wrote.
            string toolbar = Assert.Single(Directory.GetFiles(folder, "WorldCreator-*.jpg").Except(before).Except([f12]));
            Texture target = WC.Renderer.MainRenderTexture;
            foreach (string file in new[] { f12, toolbar })
            {
                using SKBitmap image = SKBitmap.Decode(file);
                Assert.Equal(((int)target.Width, (int)target.Height), (image.Width, image.Height));
            }

            // The thumbnail is the scene rendered again, cut to 16:9 and kept in the project file.
            string project = Path.Combine(folder, "thumbnail.json");
            WC.Properties.Save(project, ProjectType.WorkingFileAbsolutePaths, false);
            string b64 = (string)JObject.Parse(File.ReadAllText(project))["Thumbnail"]!["b64"];
            using SKBitmap thumbnail = SKBitmap.Decode(Convert.FromBase64String(b64));
            // 240 x 135 is 16:9.
            Assert.Equal((240, 135), (thumbnail.Width, thumbnail.Height));
        }
        finally
        {
            // Set back off even when an assertion fails, so the other session tests run without
            // the scene.
            WC.SceneEnabled = false;
        }
    }
}
