// Stand-in for SharpEXR's EXRReader (SharpEXR is not served by any registry): a little-endian
// reader over the stream an EXR file is parsed from.
namespace SharpEXR;

public class EXRReader : IDisposable
{
    internal readonly BinaryReader Reader;

    public EXRReader(Stream stream, bool leaveOpen = false)
    {
        Reader = new BinaryReader(stream, System.Text.Encoding.ASCII, leaveOpen);
    }

    /// <summary>Reads a null-terminated name, consuming the terminator.</summary>
    internal static string ReadName(BinaryReader reader)
    {
        System.Text.StringBuilder builder = new();
        for (byte b; (b = reader.ReadByte()) != 0;)
            builder.Append((char)b);
        return builder.ToString();
    }

    public void Dispose() => Reader.Dispose();
}
