using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using TextureLoading;
using Tests.Interop;
using Veldrid;
using Veldrid.ImageSharp;
using Xunit;

namespace Tests.Imaging;

public class TextureLoaderTests
{
    /// <summary>
    /// Job 20 as UserTexture runs it: TextureLoader reads the file on its task, and the result
    /// becomes a device texture whose top level holds the image: 8-bit RGBA for PNG files of either
    /// depth, the first float channel for EXR files.
    /// </summary>
    [Fact]
    public async Task LoadsPngFilesOfBothDepthsAndExrFilesIntoTextures()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            GraphicsDevice gd = MipmapTests.CreateDevice();
            async Task<byte[]> Load(string file)
            {
                // The task comes back unstarted, since Start would throw on a started one. Without
                // Start the await would not return.
                Task<IImageSharpTexture> task = TextureLoader.LoadTextureAsync(file, false, null);
                task.Start();
                IImageSharpTexture image = await task;
                using Texture texture = image.CreateDeviceTexture(gd, gd.ResourceFactory);
                return MipmapTests.ReadLevel(gd, texture, 0);
            }

            string png8 = Path.Combine(dir, "a.png"), png16 = Path.Combine(dir, "b.png"), exr = Path.Combine(dir, "c.xpexrtexture");
            using (var image = new Image<Rgba32>(2, 1))
            {
                image[0, 0] = new Rgba32(10, 20, 30, 255);
                image[1, 0] = new Rgba32(200, 100, 50, 128);
                image.SaveAsPng(png8);
            }
            using (var image = new Image<Rgba64>(2, 1))
            {
                image[0, 0] = new Rgba64(0x1234, 0x8080, 0xFFFF, 0xFFFF);
                image[1, 0] = new Rgba64(0, 0xFF00, 0x0101, 0x8080);
                image.SaveAsPng(png16, new PngEncoder { BitDepth = PngBitDepth.Bit16, ColorType = PngColorType.RgbWithAlpha });
            }
            File.WriteAllBytes(exr, ExrReaderTests.WriteExr(3, 2, 0));

            // The 8-bit file comes back unchanged, alpha 128 included.
            Assert.Equal(new byte[] { 10, 20, 30, 255, 200, 100, 50, 128 }, await Load(png8));
            // 16-bit samples are cut to 8 bits as value / 257: 0x1234 = 4660 gives 18, 0xFF00
            // gives 254 and 0x0101 gives 1.
            Assert.Equal(new byte[] { 18, 128, 255, 255, 0, 254, 1, 128 }, await Load(png16));
            byte[] floats = await Load(exr);
            // Only R, the first channel, reaches the texture: y * 10 + x for the 3 x 2 image.
            Assert.Equal(new[] { 0f, 1, 2, 10, 11, 12 }, Enumerable.Range(0, 6).Select(i => BitConverter.ToSingle(floats, 4 * i)));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
