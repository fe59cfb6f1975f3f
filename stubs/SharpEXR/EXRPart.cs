// Stand-in for SharpEXR's EXRPart (SharpEXR is not served by any registry): reads the scanline
// chunks of one part into a float or half array per channel, rows from the top of the data window.
// Uncompressed, RLE, ZIPS and ZIP chunks are read; other compressions throw NotSupportedException.
using System.Buffers.Binary;
using System.IO.Compression;
using SharpEXR.AttributeTypes;

namespace SharpEXR;

public class EXRPart
{
    internal struct Channel
    {
        public string Name;
        public int Type; // 0 uint, 1 half, 2 float
        public int Size => Type == 1 ? 2 : 4;
    }

    private static readonly string[] compressionNames = { "NONE", "RLE", "ZIPS", "ZIP", "PIZ", "PXR24", "B44", "B44A", "DWAA", "DWAB" };

    private readonly List<Channel> channels;
    private readonly int compression;
    private readonly long offsetTable;

    public Box2I DataWindow { get; }

    public Dictionary<string, float[]> FloatChannels { get; } = new();

    public Dictionary<string, Half[]> HalfChannels { get; } = new();

    internal EXRPart(Box2I dataWindow, List<Channel> channels, int compression, long offsetTable)
    {
        DataWindow = dataWindow;
        this.channels = channels;
        this.compression = compression;
        this.offsetTable = offsetTable;
    }

    // ZIP packs 16 scanlines per chunk; uncompressed, RLE and ZIPS chunks hold one.
    private int LinesPerChunk => compression == 3 ? 16 : 1;

    private int ChunkCount => (DataWindow.Height + LinesPerChunk - 1) / LinesPerChunk;

    /// <summary>Reads the pixel data from the stream the header came from, offsets counted from its start.</summary>
    public void Open(Stream stream)
    {
        Prepare();
        BinaryReader reader = new(stream);
        stream.Position = offsetTable;
        long[] offsets = new long[ChunkCount];
        for (int i = 0; i < offsets.Length; i++)
            offsets[i] = reader.ReadInt64();
        foreach (long offset in offsets)
        {
            stream.Position = offset + 4;
            int size = reader.ReadInt32();
            stream.Position = offset;
            ReadChunk(reader.ReadBytes(size + 8));
        }
    }

    /// <summary>Reads the pixel data of the file, decoding its chunks in parallel.</summary>
    public void OpenParallel(string file)
    {
        Prepare();
        byte[] data = File.ReadAllBytes(file);
        Parallel.For(0, ChunkCount, i =>
            ReadChunk(data.AsSpan((int)BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan((int)offsetTable + i * 8)))));
    }

    public void Close()
    {
        FloatChannels.Clear();
        HalfChannels.Clear();
    }

    private void Prepare()
    {
        if (compression > 3)
            throw new NotSupportedException($"EXR compression {(compression < compressionNames.Length ? compressionNames[compression] : compression.ToString())} is not supported; only NONE, RLE, ZIPS and ZIP are read.");
        int count = DataWindow.Width * DataWindow.Height;
        foreach (Channel c in channels)
            if (c.Type == 1)
                HalfChannels[c.Name] = new Half[count];
            else if (c.Type == 2)
                FloatChannels[c.Name] = new float[count];
    }

    /// <summary>
    /// One chunk: its first scanline's y, the data size, then per scanline every channel's row in
    /// name order (the order OpenEXR stores channel data in).
    /// </summary>
    private void ReadChunk(ReadOnlySpan<byte> chunk)
    {
        int y = BinaryPrimitives.ReadInt32LittleEndian(chunk);
        int size = BinaryPrimitives.ReadInt32LittleEndian(chunk.Slice(4));
        int width = DataWindow.Width;
        int lines = Math.Min(LinesPerChunk, DataWindow.YMax - y + 1);
        int expected = lines * width * channels.Sum(c => c.Size);
        ReadOnlySpan<byte> data = Decompress(chunk.Slice(8, size), expected);

        Channel[] sorted = channels.OrderBy(c => c.Name, StringComparer.Ordinal).ToArray();
        int pos = 0;
        for (int line = 0; line < lines; line++)
        {
            int start = (y - DataWindow.YMin + line) * width;
            foreach (Channel c in sorted)
            {
                if (c.Type == 1)
                {
                    Half[] target = HalfChannels[c.Name];
                    for (int x = 0; x < width; x++)
                        target[start + x] = new Half(BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(pos + x * 2)));
                }
                else if (c.Type == 2)
                {
                    float[] target = FloatChannels[c.Name];
                    for (int x = 0; x < width; x++)
                        target[start + x] = BinaryPrimitives.ReadSingleLittleEndian(data.Slice(pos + x * 4));
                }
                pos += width * c.Size;
            }
        }
    }

    private byte[] Decompress(ReadOnlySpan<byte> packed, int expected)
    {
        // A chunk that would not shrink is stored as it is, whatever the compression.
        if (packed.Length == expected)
            return packed.ToArray();
        if (compression == 0)
            throw new InvalidDataException("Uncompressed EXR chunk has the wrong size.");

        byte[] t = new byte[expected];
        if (compression == 1)
        {
            int o = 0;
            for (int i = 0; i < packed.Length;)
            {
                int n = (sbyte)packed[i++];
                if (n < 0)
                {
                    packed.Slice(i, -n).CopyTo(t.AsSpan(o));
                    i -= n;
                    o -= n;
                }
                else
                {
                    t.AsSpan(o, n + 1).Fill(packed[i++]);
                    o += n + 1;
                }
            }
        }
        else
        {
            using ZLibStream z = new(new MemoryStream(packed.ToArray()), CompressionMode.Decompress);
            z.ReadExactly(t);
        }

        // Undo the byte predictor, then interleave the two halves back into one stream.
        for (int i = 1; i < t.Length; i++)
            t[i] = (byte)(t[i - 1] + t[i] - 128);
        byte[] result = new byte[expected];
        int half = (expected + 1) / 2;
        for (int i = 0; i < expected; i++)
            result[i] = t[(i & 1) == 0 ? i / 2 : half + i / 2];
        return result;
    }
}
