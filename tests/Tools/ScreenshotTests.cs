using System.Runtime.CompilerServices;
using SkiaSharp;
using Veldrid;
using Veldrid.Sdl2;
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
    private static void Press(SDL_Keycode key)
    {
        foreach (SDL_EventType type in new[] { SDL_EventType.KeyDown, SDL_EventType.KeyUp })
        {
            SDL_Event e = default;
            ref SDL_KeyboardEvent keyboard = ref Unsafe.As<SDL_Event, SDL_KeyboardEvent>(ref e);
            keyboard.type = type;
            keyboard.keysym.sym = key;
            Sdl2Native.SDL_PushEvent(ref e);
            WC.Update();
        }
    }

    [Fact]
    public void F11SavesTheFrameWithItsUiInAnImageOfTheRenderTargetsSize()
    {
        using var _ = Ui.BehindLogin();
        WC.User.TransparentBackground = true;
        string folder = WorldCreator3.User.GlobalUserDir;
        string[] before = Directory.GetFiles(folder, "WorldCreator-*.png");
        WC.Update();

        Press(SDL_Keycode.SDLK_F11);

        string file = Assert.Single(Directory.GetFiles(folder, "WorldCreator-*.png").Except(before));
        using SKBitmap image = SKBitmap.Decode(file);
        Texture target = WC.Renderer.MainRenderTexture;
        Assert.Equal((int)target.Width, image.Width);
        Assert.Equal((int)target.Height, image.Height);
        MappedResource mapped = WC.Graphics.Map(target, MapMode.Read);
        byte[] frame = new byte[mapped.SizeInBytes];
        System.Runtime.InteropServices.Marshal.Copy(mapped.Data, frame, 0, frame.Length);
        WC.Graphics.Unmap(target);
        using SKBitmap rgba = image.Copy(SKColorType.Rgba8888);
        Assert.Equal(frame, rgba.Bytes);
    }
}
