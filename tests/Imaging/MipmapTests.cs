using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using Veldrid;
using Veldrid.ImageSharp;
using Veldrid.Sdl2;
using Veldrid.StartupUtilities;
using WorldCreator3.Assets.Textures;
using Xunit;

namespace Tests.Imaging;

public class MipmapTests
{
    internal static GraphicsDevice CreateDevice() => VeldridStartup.CreateGraphicsDevice(
        new Sdl2Window("test", 0, 0, 4, 4, SDL_WindowFlags.Resizable, false), new GraphicsDeviceOptions(false), GraphicsBackend.Vulkan);

    internal static byte[] ReadLevel(GraphicsDevice gd, Texture texture, uint level)
    {
        MappedResource map = gd.Map(texture, MapMode.Read, level);
        byte[] bytes = new byte[map.SizeInBytes];
        Marshal.Copy(map.Data, bytes, 0, bytes.Length);
        gd.Unmap(texture, level);
        return bytes;
    }

    /// <summary>
    /// A single-channel texture the way UserTexture makes one: 5x3 halves to 2x1 and then 1x1, each
    /// texel the mean of the 2x2 below it (rows past the edge repeat the last one), and every level
    /// reaches the device texture.
    /// </summary>
    [Fact]
    public void MipChainHalvesDownToOneTexelAndEveryLevelIsUploaded()
    {
        var image = new Image<R8>(5, 3);
        for (int y = 0; y < 3; y++)
            for (int x = 0; x < 5; x++)
                image[x, y] = new R8 { Value = (byte)(10 + 10 * x + 20 * y) };

        var texture = new ImageSharpTextureR8(image, true);

        Assert.Equal(new[] { (5, 3), (2, 1), (1, 1) }, texture.Images.Select(i => (i.Width, i.Height)));
        Assert.Equal(ImageSharpTextureR8.ComputeMipLevels(5, 3), texture.Images.Length);

        GraphicsDevice gd = CreateDevice();
        using Texture device = texture.CreateDeviceTexture(gd, gd.ResourceFactory);
        Assert.Equal(3u, device.MipLevels);
        Assert.Equal(new byte[] { 10, 20, 30, 40, 50, 30, 40, 50, 60, 70, 50, 60, 70, 80, 90 }, ReadLevel(gd, device, 0));
        Assert.Equal(new byte[] { 25, 45 }, ReadLevel(gd, device, 1));
        Assert.Equal(new byte[] { 35 }, ReadLevel(gd, device, 2));
    }
}
