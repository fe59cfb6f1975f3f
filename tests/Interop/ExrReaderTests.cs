using System.Text;
using SharpEXR;
using Xunit;

namespace Tests.Interop;

public class ExrReaderTests
{
    /// <summary>
    /// Writes an uncompressed scanline EXR the way ExrConverter.WriteExr does: channels listed as
    /// R, G, B, attribute type names that are not the standard ones, an offset table, and each
    /// line's data in channel name order (B, G, R). Pixel (x, y) of channel c holds c * 100 + y * 10 + x.
    /// </summary>
    internal static byte[] WriteExr(int width, int height, byte compression)
    {
        MemoryStream stream = new();
        BinaryWriter w = new(stream, Encoding.ASCII);
        void Attribute(string name, int size)
        {
            w.Write(Encoding.ASCII.GetBytes(name + "\0type\0"));
            w.Write(size);
        }
        // The EXR magic number, then version 2 with no flags: a single-part scanline file.
        w.Write(20000630);
        w.Write(2);
        // Three entries of 18 bytes (name and null, then four ints) and the list's closing null: 1
        // + 3 * 18 = 55.
        Attribute("channels", 1 + 3 * 18);
        foreach (string c in new[] { "R", "G", "B" })
        {
            w.Write(Encoding.ASCII.GetBytes(c + "\0"));
            // Pixel type 2 is 32-bit float. Then come the linear flag with its reserved bytes as
            // one int, and x and y sampling of 1.
            w.Write(2);
            w.Write(0);
            w.Write(1);
            w.Write(1);
        }
        w.Write((byte)0);
        Attribute("compression", 1);
        w.Write(compression);
        Attribute("dataWindow", 16);
        foreach (int v in new[] { 0, 0, width - 1, height - 1 })
            w.Write(v);
        w.Write((byte)0);

        // Each line holds its y and size ints, then 3 channels of 4-byte floats: 44 bytes for
        // width 3.
        int lineLength = width * 4 * 3 + 8;
        for (int y = 0; y < height; y++)
            w.Write(stream.Position + (height - y) * 8 + y * lineLength);
        for (int y = 0; y < height; y++)
        {
            w.Write(y);
            w.Write(lineLength - 8);
            foreach (int c in new[] { 2, 1, 0 })
                for (int x = 0; x < width; x++)
                    w.Write(c * 100f + y * 10 + x);
        }
        return stream.ToArray();
    }

    [Fact]
    public void ReadsTheScanlineLayoutOfTheOwnWriter()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exr");
        File.WriteAllBytes(file, WriteExr(3, 2, 0));
        try
        {
            EXRPart part = EXRFile.FromFile(file).Parts[0];
            part.OpenParallel(file);
            Assert.Equal((3, 2), (part.DataWindow.Width, part.DataWindow.Height));
            Assert.Equal(new[] { "R", "G", "B" }, part.FloatChannels.Keys);
            // R holds y * 10 + x. B[5] is (2, 1) of channel 2: 200 + 10 + 2 = 212.
            Assert.Equal(new[] { 0f, 1, 2, 10, 11, 12 }, part.FloatChannels["R"]);
            Assert.Equal(212f, part.FloatChannels["B"][5]);

            using FileStream stream = File.OpenRead(file);
            using EXRReader reader = new(stream, true);
            part = EXRFile.FromReader(reader).Parts[0];
            stream.Position = 0;
            part.Open(stream);
            // G[4] is (1, 1) of channel 1: 100 + 10 + 1 = 111.
            Assert.Equal(111f, part.FloatChannels["G"][4]);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void RefusesCompressionItCannotRead()
    {
        // The header is read from one stream. Open gets a fresh stream of the same bytes, at its
        // start.
        EXRPart part = EXRFile.FromReader(new EXRReader(new MemoryStream(WriteExr(2, 2, 4)))).Parts[0];
        Assert.Throws<NotSupportedException>(() => part.Open(new MemoryStream(WriteExr(2, 2, 4))));
    }
}
