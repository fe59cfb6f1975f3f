// Stand-in for SharpEXR's EXRFile (SharpEXR is not served by any registry): parses the header of a
// single-part scanline OpenEXR file into one EXRPart. Tiled, deep and multi-part files are refused
// with NotSupportedException.
using SharpEXR.AttributeTypes;

namespace SharpEXR;

public class EXRFile
{
    private const int Magic = 20000630;

    public List<EXRPart> Parts { get; } = new();

    public static EXRFile FromFile(string file)
    {
        using EXRReader reader = new(File.OpenRead(file));
        return FromReader(reader);
    }

    public static EXRFile FromReader(EXRReader reader)
    {
        BinaryReader r = reader.Reader;
        if (r.ReadInt32() != Magic)
            throw new InvalidDataException("Not an OpenEXR file.");
        int version = r.ReadInt32();
        if ((version & 0xFF) != 2)
            throw new NotSupportedException($"OpenEXR version {version & 0xFF} is not supported.");
        if ((version & 0x1A00) != 0)
            throw new NotSupportedException("Only single-part scanline OpenEXR files are supported, not tiled, deep or multi-part ones.");

        List<EXRPart.Channel> channels = null;
        Box2I dataWindow = null;
        int compression = 0;
        // Attributes are read by name with their declared size, so unknown ones are skipped whole.
        for (string name; (name = EXRReader.ReadName(r)).Length > 0;)
        {
            EXRReader.ReadName(r); // the type name: attributes are known by name
            byte[] value = r.ReadBytes(r.ReadInt32());
            using BinaryReader v = new(new MemoryStream(value));
            switch (name)
            {
                case "channels":
                    channels = new();
                    while (v.PeekChar() > 0)
                    {
                        EXRPart.Channel c = new() { Name = EXRReader.ReadName(v), Type = v.ReadInt32() };
                        v.ReadInt32(); // pLinear and reserved bytes
                        if (v.ReadInt32() != 1 || v.ReadInt32() != 1)
                            throw new NotSupportedException($"Subsampled EXR channel {c.Name} is not supported.");
                        channels.Add(c);
                    }
                    break;
                case "compression":
                    compression = value[0];
                    break;
                case "dataWindow":
                    dataWindow = new Box2I { XMin = v.ReadInt32(), YMin = v.ReadInt32(), XMax = v.ReadInt32(), YMax = v.ReadInt32() };
                    break;
            }
        }

        if (channels == null || dataWindow == null)
            throw new InvalidDataException("OpenEXR header lacks its channels or dataWindow attribute.");

        EXRFile result = new();
        result.Parts.Add(new EXRPart(dataWindow, channels, compression, r.BaseStream.Position));
        return result;
    }
}
