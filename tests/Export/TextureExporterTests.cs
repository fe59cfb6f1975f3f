using System.Buffers.Binary;
using BitMiracle.LibTiff.Classic;
using RawImport;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3;
using WorldCreator3.Generating.Export;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using Xunit;

namespace Tests.Export;

/// <summary>
/// The user and the renderer over the Veldrid stand-in, made as WorldCreator.Initialize makes them.
/// </summary>
internal static class ExportSetup
{
    /// <summary>
    /// Built once for all tests in the process, on first use.
    /// </summary>
    private static readonly Lazy<Renderer> renderer = new(() =>
    {
        Set(nameof(WorldCreator3.WorldCreator.User), new User());
        Renderer r = new(new Sdl2Window("Tests", 0, 0, 64, 64, SDL_WindowFlags.Resizable, false));
        Set(nameof(WorldCreator3.WorldCreator.Renderer), r);
        return r;
    });

    private static void Set(string property, object value)
        => typeof(WorldCreator3.WorldCreator).GetProperty(property)!.SetValue(null, value);

    public static Renderer Renderer => renderer.Value;
}

/// <summary>
/// The encoders of TextureExporter on a 4x3 height texture (R32_Float, as the height map pipeline
/// hands it over) whose bytes are uploaded through the stand-in.
/// </summary>
public class TextureExporterTests : IDisposable
{
    private const int W = 4, H = 3;
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly Texture texture;

    public TextureExporterTests()
    {
        GraphicsDevice graphics = ExportSetup.Renderer.Graphics;
        texture = graphics.ResourceFactory.CreateTexture(TextureDescription.Texture2D(W, H, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled));
        // Texel i holds i / 11, so the 12 texels run from 0 to exactly 1.
        graphics.UpdateTexture(texture, Enumerable.Range(0, W * H).Select(i => i / 11f).ToArray(), 0, 0, 0, W, H, 1, 0, 0);
    }

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// The height that lands at file row y: the encoders write the texture's last row first.
    /// </summary>
    private static float Height(int x, int y) => ((H - 1 - y) * W + x) / 11f;

    private string Save(ITextureExportInfo info, string name)
    {
        ProgressHandler handler = new();
        // One item, taken by GetNextItem. The handler is finished once that item is done.
        handler.StartProgress(1);
        string path = Path.Combine(dir, name);
        texture.SaveInBackground(path, 0, new HeightmapExportPipeline { Format = info }, info, default,
            handler.GetNextItem(), new Veldrid.Rectangle(0, 0, W, H), out string error).Wait();
        Assert.Null(error);
        Assert.True(handler.Finished);
        return path;
    }

    [Fact]
    public void Raw16BigEndianReadsBackThroughTheRawImport()
    {
        byte[] file = File.ReadAllBytes(Save(new ExportInfoRaw { BitDepth = RawBitDepth.Int16, ByteOrder = RawByteOrder.BigEndian, Channels = ExportChannels.R }, "h.raw"));
        Assert.Equal(W * H * 2, file.Length);
        // Offset 2 is texel (1, 0) of the file, height 9 / 11. RAW rounds 53619.5 to 53620, where
        // TIFF and PNG below truncate.
        Assert.Equal((ushort)MathF.Round(Height(1, 0) * ushort.MaxValue), BinaryPrimitives.ReadUInt16BigEndian(file.AsSpan(2)));

        // Behind a 16-byte header, as other tools write one: the import skips it and swaps the bytes.
        RawImportSettings settings = new() { Width = W, Height = H, BitDepth = RawBitDepth.Int16, BigEndian = true, HeaderSize = 16 };
        using MemoryStream stream = new(new byte[16].Concat(file).ToArray());
        // 16 + 24 = 40 bytes.
        Assert.Equal(stream.Length, settings.GetFileSize());
        byte[] data = RawImporter.Raw(stream, settings);
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
                Assert.Equal((ushort)MathF.Round(Height(x, y) * ushort.MaxValue), BitConverter.ToUInt16(data, (y * W + x) * 2));
    }

    [Fact]
    public void TiffCarriesTheSamplesAndTheGeoTiffTags()
    {
        string path = Save(new ExportInfoTiff { Format = TiffExportFormat.Int16, SingleChannel = true }, "h.tif");
        // Read as a reader that doesn't know the writer's tag definitions sees the file.
        Tiff.TiffExtendProc writerTags = Tiff.SetTagExtender(null);
        using Tiff tiff = Tiff.Open(path, "r");
        Tiff.SetTagExtender(writerTags);
        Assert.Equal(W, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
        Assert.Equal(H, tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
        Assert.Equal(16, tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt());
        Assert.Equal(1, tiff.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt());
        // One 16-bit channel takes two bytes a texel.
        byte[] row = new byte[W * 2];
        for (int y = 0; y < H; y++)
        {
            tiff.ReadScanline(row, y);
            for (int x = 0; x < W; x++)
                Assert.Equal((ushort)(Height(x, y) * ushort.MaxValue), BitConverter.ToUInt16(row, x * 2));
        }

        // WGS 84 (EPSG 4326) with its ellipsoid, one unit per pixel from the origin.
        short[] keys = tiff.GetField((TiffTag)34735)[1].ToShortArray();
        // Four header shorts and seven keys of four shorts each. keys[12..16] is the third key.
        Assert.Equal(32, keys.Length);
        Assert.Equal(new short[] { 2048, 0, 1, 4326 }, keys[12..16]);
        Assert.Equal(new[] { 298.257223563, 6378137.0 }, tiff.GetField((TiffTag)34736)[1].ToDoubleArray());
        Assert.Equal(new[] { 1.0, 1.0, 0.0 }, tiff.GetField((TiffTag)33550)[1].ToDoubleArray());
        Assert.Equal(new double[6], tiff.GetField((TiffTag)33922)[1].ToDoubleArray());
        Assert.StartsWith("WGS 84|", tiff.GetField((TiffTag)34737)[1].ToString());
    }

    [Fact]
    public void Png16BitKeepsTheHeights()
    {
        string path = Save(new ExportInfoPng { Is16Bit = true, SingleChannel = true }, "h.png");
        using Image<L16> image = Image.Load<L16>(path);
        PngMetadata png = image.Metadata.GetPngMetadata();
        Assert.Equal(PngBitDepth.Bit16, png.BitDepth);
        Assert.Equal(PngColorType.Grayscale, png.ColorType);
        Assert.Equal((W, H), (image.Width, image.Height));
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
                Assert.Equal((ushort)(Height(x, y) * ushort.MaxValue), image[x, y].PackedValue);
    }
}
