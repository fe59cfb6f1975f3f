/*
 * Reads the first part of an EXR file into a single-channel GPU texture, and writes pixel data
 * from mapped texture memory out as an uncompressed scanline EXR stream. LoadTexture uses SharpEXR
 * and uploads one float or half channel. WriteExr writes the magic number and version, then a
 * header built from the Write* attribute helpers, then a table of row offsets, then one chunk per
 * row. Each chunk holds every exported channel, de-interleaved by a converter taken from
 * conversionTable, which is indexed by the source InputType and the requested PixelType.
 * ReadAttribute and ReadChannels parse the same attribute layout back into NamedAttribute objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using SharpEXR;
using Veldrid;
using WorldCreator3.Generating.Export;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;
using static WorldCreator3.WorldCreator;

namespace ExrTexture
{
    internal static class ExrConverter
    {
        /// <summary>
        /// Rows are indexed by InputType (Uint8 = 0, Float = 1) and columns by PixelType (Int,
        /// Half, Float), so both enums' numeric order must match the static constructor's layout.
        /// </summary>
        private static readonly PixelConverter[,] conversionTable;

        /// <summary>
        /// Returns null and logs on every failure path. Only the first part and only one channel
        /// are used, and float channels take precedence over half channels.
        /// </summary>
        public static Texture LoadTexture(string file)
        {
            // Declared outside the try block so the finally block can close the part even if an
            // exception is thrown after it was assigned.
            EXRPart? part = null;

            try
            {
                EXRFile exrFile = EXRFile.FromFile(file);

                if (exrFile == null || exrFile.Parts.Count == 0)
                {
                    Logger.Log($"Failed to load EXR. Failed to open file.", LogType.Error);
                    return null;
                }

                part = exrFile.Parts[0];
                // The part's pixel data is opened here so that the channel dictionaries can be
                // read below; the finally block closes it again.
                part.OpenParallel(file);

                uint width = (uint) part.DataWindow.Width;
                uint height = (uint) part.DataWindow.Height;

                // The texture is created with a full mip chain and the GenerateMipmaps flag, but
                // only level 0 is filled by UpdateTexture here.
                uint mipLevels = TextureHelper.ComputeMipLevels(width, height);

                Texture target;
                if (part.FloatChannels.Count > 0)
                {
                    target = Graphics.ResourceFactory.CreateTexture(
                        TextureDescription.Texture2D(width, height, mipLevels, 1, PixelFormat.R32_Float,
                            TextureUsage.Sampled | TextureUsage.GenerateMipmaps));

                    // Takes whichever channel enumerates first. Any further channels, such as G
                    // and B in an RGB file, are ignored, so the result is always one channel.
                    float[] data = part.FloatChannels.First().Value;
                    Graphics.UpdateTexture(target, data, 0, 0, 0, width, height, 1, 0, 0);
                }
                else if (part.HalfChannels.Count > 0)
                {
                    target = Graphics.ResourceFactory.CreateTexture(
                        TextureDescription.Texture2D(width, height, mipLevels, 1, PixelFormat.R16_Float,
                            TextureUsage.Sampled | TextureUsage.GenerateMipmaps));

                    SharpEXR.Half[] data = part.HalfChannels.First().Value;
                    Graphics.UpdateTexture(target, data, 0, 0, 0, width, height, 1, 0, 0);
                }
                else
                {
                    Logger.Log("Failed to load EXR, not supported!", LogType.Error);
                    return null;
                }

                Graphics.Unmap(target);

                return target;
            }
            catch (Exception e)
            {
                Logger.Log("Failed to load EXR", e, LogType.Error);
                return null;
            }
            finally
            {
                // Runs on success and on failure. The null check covers failures that happen
                // before a part was assigned.
                part?.Close();
            }
        }

        /// <summary>
        /// Gives the byte size of one EXR sample: Int 4, Half 2, Float 4. Any other value returns
        /// 0.
        /// </summary>
        private static int GetPixelSize(PixelType exrType)
        {
            switch (exrType)
            {
                case PixelType.Int:
                    return sizeof(int);
                case PixelType.Half:
                    return 2;
                case PixelType.Float:
                    return sizeof(float);
            }

            return 0;
        }

        /// <summary>
        /// Gives the bytes per channel in the source texture memory, which WriteExr uses to step
        /// between channels of one pixel. Formats other than the four listed throw
        /// NotSupportedException.
        /// </summary>
        private static int GetTargetPixelSizePerChannel(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.R8_G8_B8_A8_UNorm:
                    return 1;
                case PixelFormat.R8_UNorm:
                    return 1;
                case PixelFormat.R32_G32_B32_A32_Float:
                    return 4;
                case PixelFormat.R32_Float:
                    return 4;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Gives the channels stored per pixel in texture memory (4 for RGBA formats, 1 for
        /// single-red formats). WriteExr multiplies this by the channel size to get the byte stride
        /// between pixels.
        /// </summary>
        private static int GetTargetChannelCount(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.R8_G8_B8_A8_UNorm:
                    return 4;
                case PixelFormat.R8_UNorm:
                    return 1;
                case PixelFormat.R32_G32_B32_A32_Float:
                    return 4;
                case PixelFormat.R32_Float:
                    return 1;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Gives the number of channels exported per pixel. RGBA formats give 3, so the channel at
        /// index 3 (alpha) is never read by WriteExr.
        /// </summary>
        private static int GetTargetChannelPixelCount(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.R8_G8_B8_A8_UNorm:
                    return 3;
                case PixelFormat.R8_UNorm:
                    return 1;
                case PixelFormat.R32_G32_B32_A32_Float:
                    return 3;
                case PixelFormat.R32_Float:
                    return 1;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Chooses the conversionTable row: 8-bit normalized formats read bytes, and 32-bit float
        /// formats read floats.
        /// </summary>
        private static InputType GetTargetInputType(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.R8_G8_B8_A8_UNorm:
                    return InputType.Uint8;
                case PixelFormat.R8_UNorm:
                    return InputType.Uint8;
                case PixelFormat.R32_G32_B32_A32_Float:
                    return InputType.Float;
                case PixelFormat.R32_Float:
                    return InputType.Float;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Numeric values serve as row indices into conversionTable.
        /// </summary>
        public enum InputType
        {
            Uint8,
            Float,
        }

        /// <summary>
        /// Numeric values (0, 1, 2) serve as conversionTable column indices and are also written
        /// unchanged as each channel's pixel type in the EXR channel list.
        /// </summary>
        public enum PixelType
        {
            Int,
            Half,
            Float
        }

        /// <summary>
        /// Reads pixelWidth bytes, one every sourceOffset bytes, maps 0..255 to 0..1, and scales
        /// the result by int.MaxValue into packed ints in target.
        /// </summary>
        private static unsafe void Convert8ToInt(byte* source, byte* target, int pixelWidth, int sourceOffset)
        {
            int* targetIntPtr = (int*) target;
            for (uint i = 0; i < pixelWidth; i++)
            {
                // sourceOffset is the byte stride between pixels, so this picks the same channel
                // from consecutive pixels; for RGBA8 the stride is 4.
                var val8Uint = source[i * sourceOffset];
                var val8 = val8Uint / 255f;
                targetIntPtr[i] = (int) (val8 * int.MaxValue);
            }
        }

        /// <summary>
        /// Same strided byte read as Convert8ToInt, but the normalized value is narrowed to
        /// System.Half, packed 2 bytes apart in target.
        /// </summary>
        private static unsafe void Convert8ToHalf(byte* source, byte* target, int pixelWidth, int sourceOffset)
        {
            System.Half* targetHalfPtr = (System.Half*) target;
            for (uint i = 0; i < pixelWidth; i++)
            {
                var val8Uint = source[i * sourceOffset];
                var val8 = val8Uint / 255f;
                targetHalfPtr[i] = (System.Half) val8;
            }
        }

        /// <summary>
        /// Normalizes each strided byte to a float in 0..1. For example, 51 becomes 51 / 255 = 0.2.
        /// </summary>
        private static unsafe void Convert8ToFloat(byte* source, byte* target, int pixelWidth, int sourceOffset)
        {
            float* targetFloatPtr = (float*) target;
            for (uint i = 0; i < pixelWidth; i++)
            {
                var val8Uint = source[i * sourceOffset];
                var val8Float = val8Uint / 255f;
                targetFloatPtr[i] = val8Float;
            }
        }

        /// <summary>
        /// Reads a float every sourceOffset bytes and scales it by int.MaxValue, treating the input
        /// as a 0..1 value.
        /// </summary>
        private static unsafe void ConvertFloatToInt(byte* source, byte* target, int pixelWidth, int sourceOffset)
        {
            int* targetIntPtr = (int*) target;
            for (uint i = 0; i < pixelWidth; i++)
            {
                targetIntPtr[i] = (int) (*(float*) (source + (i * sourceOffset)) * int.MaxValue);
            }
        }

        /// <summary>
        /// Narrows each strided float to System.Half, losing precision and range beyond what half
        /// can hold.
        /// </summary>
        private static unsafe void ConvertFloatToHalf(byte* source, byte* target, int pixelWidth, int sourceOffset)
        {
            System.Half* targetHalfPtr = (System.Half*) target;
            for (uint i = 0; i < pixelWidth; i++)
            {
                targetHalfPtr[i] = (System.Half) (*(float*) (source + (i * sourceOffset)));
            }
        }

        /// <summary>
        /// Does no value change, only de-interleaves one float channel into a packed row.
        /// </summary>
        private static unsafe void CopyFloatToFloat(byte* source, byte* target, int pixelWidth, int sourceOffset)
        {
            float* targetFloatPtr = (float*) target;
            for (uint i = 0; i < pixelWidth; i++)
            {
                targetFloatPtr[i] = *(float*) (source + (i * sourceOffset));
            }
        }

        /// <summary>
        /// Base class for parsed header attributes. ReadAttribute stores the attribute's type
        /// string in Label, not its name.
        /// </summary>
        private class NamedAttribute
        {
            public readonly string Label;

            public NamedAttribute(string label)
            {
                Label = label;
            }
        }

        /// <summary>
        /// One entry of the EXR channel list: the channel name and its sample type, as written by
        /// WriteChannels and read by ReadChannels.
        /// </summary>
        private struct ChannelInfo
        {
            public string Name;
            public PixelType PixelType2;

            public ChannelInfo(string name, PixelType pixelType)
            {
                Name = name;
                PixelType2 = pixelType;
            }
        }

        /// <summary>
        /// Carries the parsed payload of an attribute whose type ReadAttribute recognises, or the
        /// raw bytes otherwise.
        /// </summary>
        private class TypedAttribute<T> : NamedAttribute
        {
            public readonly T Value;

            public TypedAttribute(string label, T value) : base(label)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Bounds are inclusive; WriteExr passes width - 1 and height - 1 as the maxima.
        /// </summary>
        private struct IntRect
        {
            public int MinX, MinY, MaxX, MaxY;

            public IntRect(int minX, int minY, int maxX, int maxY)
            {
                MinX = minX;
                MinY = minY;
                MaxX = maxX;
                MaxY = maxY;
            }
        }

        /// <summary>
        /// Converts one row of one channel: it reads pixelWidth samples from source at a stride of
        /// sourceOffset bytes and writes them packed into target.
        /// </summary>
        unsafe delegate void PixelConverter(byte* source, byte* target, int pixelWidth, int sourceOffset);

        /// <summary>
        /// pointer must address mapped texture data in texture.Format. The data holds consecutive
        /// blocks of width*height pixels, and mipLevel and the block index both step through it in
        /// units of imageDataSize. pixelWidth sets how many blocks of exported channels are written
        /// per row.
        /// </summary>
        public static unsafe void WriteExr(Stream stream, IProgressItem item, nint pointer, Texture texture,
            PixelType pixelType, int pixelWidth, uint mipLevel)
        {
            int exrPixelSize = GetPixelSize(pixelType);
            int targetPixelSizePerChannel = GetTargetPixelSizePerChannel(texture.Format);
            int targetChannelPixelCount = GetTargetChannelCount(texture.Format);

            int sourceOffsetIncrement = targetChannelPixelCount * targetPixelSizePerChannel;
            InputType srcType = GetTargetInputType(texture.Format);
            // Ceiling of pixelWidth over channels per pixel. For example, pixelWidth 8 with an
            // RGBA format gives 7 / 4 + 1 = 2 blocks, and pixelWidth 4 gives 1.
            int lineCount = (pixelWidth - 1) / targetChannelPixelCount + 1;
            int channelCount = GetTargetChannelPixelCount(texture.Format);

            // For example, R8_G8_B8_A8_UNorm with PixelType.Half selects row Uint8, column Half,
            // which is Convert8ToHalf.
            PixelConverter? converter = conversionTable[(int) srcType, (int) pixelType];

            using BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII);
            // The writer declared just above is disposed when the method returns, and with this
            // constructor that also closes stream.
            var width = (int) texture.Width;
            var height = (int) texture.Height;

            // EXR magic number followed by version 2 with no flag bits, both as little-endian
            // ints.
            writer.Write(20000630);
            writer.Write(2);

            string?[] channels = {
                "R", "G", "B", "A"
            };
            List<ChannelInfo> channelList = new List<ChannelInfo>();
            // The first four channels are named R, G, B, A, and later ones are named "0", "1", and
            // so on. For example, 3 channels across 2 blocks give R, G, B, A, 0, 1.
            for (int i = 0; i < channelCount * lineCount; i++) channelList.Add(
                new ChannelInfo(((i >= channels.Length ? (i - 4).ToString() : channels[i]))!, pixelType));

            WriteChannels(writer, "channels", channelList.ToArray());
            // The attribute with a single zero byte declares no compression, which is why rows are
            // written raw below.
            WriteNull(writer, "compression");
            WriteBox2I(writer, "dataWindow", new IntRect(0, 0, width - 1, height - 1));
            WriteBox2I(writer, "displayWindow", new IntRect(0, 0, width - 1, height - 1));
            WriteLineOrder(writer, "lineOrder");
            WriteFloat(writer, "pixelAspectRatio", 1.0f);
            WriteVector2(writer, "screenWindowCenter", 0f, 0f);
            WriteFloat(writer, "screenWindowWidth", 1.0f);
            // A zero byte where the next attribute name would start ends the header.
            writer.Write((byte) 0); //end of header

            // Offsets in the table are computed from this position, so they are absolute file
            // offsets only when the stream started at position 0.
            int headerLength = (int) stream.Position;

            // Bytes in one row of one channel. For example, width 512 with Half samples gives
            // 1024.
            int sourceLineLength = width * exrPixelSize;

            // Each chunk holds a 4-byte row index, a 4-byte size, and every channel row. For
            // example, 1024 bytes × 1 block × 3 channels + 8 gives 3080.
            int targetLineLength = sourceLineLength * lineCount * channelCount + 8;

            // The offset table holds one 8-byte entry per row, and the first chunk starts right
            // after it.
            int imageOffsetTableStart = headerLength + (height * 8);
            // Bytes in one block of source pixels. For example, 512×512 RGBA8 gives 512 × 512 × 4
            // = 1048576.
            int imageDataSize = width * height * sourceOffsetIncrement;

            for (int i = 0; i < height; i++)
                writer.Write((long) imageOffsetTableStart + (i * targetLineLength));

            // One buffer is reused for every channel row; each converter call overwrites it before
            // it is written out.
            var targetBuffer = new byte[sourceLineLength];
            byte* imageData = (byte*) pointer.ToPointer() + mipLevel * imageDataSize;

            fixed (byte* targetBufferPointer = targetBuffer)
            {
                for (int j = 0; j < height; j++)
                {
                    // EXR row j is taken from source row height - j - 1, so the image is flipped
                    // vertically.
                    var targetLinePtr = imageData + (height - j - 1) * width * sourceOffsetIncrement;

                    // Chunk header: the row's y coordinate, then the byte count of the pixel data
                    // that follows.
                    writer.Write(j);
                    writer.Write(sourceLineLength * lineCount * channelCount);

                    for (int k = 0; k < lineCount; k++)
                    {
                        for (int l = 0; l < channelCount; l++)
                        {
                            // The loops run from the last block and the last exported channel
                            // backwards. For RGBA8 with one block, rows go out from byte offsets
                            // 2, 1, 0 within each pixel.
                            converter(targetLinePtr + targetPixelSizePerChannel * (channelCount - l - 1) +
                                      (lineCount - k - 1) * imageDataSize, targetBufferPointer, width,
                                sourceOffsetIncrement);
                            writer.Write(targetBuffer);
                        }
                    }

                    // Progress reaches 1 on the last row.
                    item.SetProgress(j / (float) (height - 1));
                }
            }

            item.Finish();
        }

        /// <summary>
        /// Reads the attribute name, its type string and its declared size. Recognised types are
        /// parsed into typed values that consume a fixed number of bytes; any other type is kept as
        /// size raw bytes.
        /// </summary>
        private static void ReadAttribute(BinaryReader reader, out string name, out NamedAttribute attribute)
        {
            name = ReadString(reader);
            string type = ReadString(reader);
            int size = reader.ReadInt32();

            if (type == Strings2.StringLookup.Decode2(unchecked(-1447801153 - 519220264) ^ -1967070707))
                attribute = new TypedAttribute<IntRect>(type,
                    new IntRect(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
            else if (type == Strings2.StringLookup.Decode2(363294973 ^ 363220799))
                attribute = new TypedAttribute<byte>(type, reader.ReadByte());
            else if (type == Strings2.StringLookup.Decode2(-1562310250 ^ -1562359490))
                attribute = new TypedAttribute<Vector2>(type, new Vector2(reader.ReadSingle(), reader.ReadSingle()));
            else if (type == Strings2.StringLookup.Decode2(unchecked(-1652542794 + 99579805) ^ -1553011999))
                attribute = new TypedAttribute<float>(type, reader.ReadSingle());
            else if (type == Strings2.StringLookup.Decode2(-492361808 ^ -492410974))
                attribute = new TypedAttribute<byte>(type, reader.ReadByte());
            else if (type == Strings2.StringLookup.Decode2(2134229059 >> 1 ^ 1067163873))
                attribute = new TypedAttribute<ChannelInfo[]>(type, ReadChannels(reader));
            else
                attribute = new TypedAttribute<byte[]>(type, reader.ReadBytes(size));
        }

        /// <summary>
        /// Collects characters up to a zero character. ReadChar throws EndOfStreamException if the
        /// stream ends before the terminator.
        /// </summary>
        private static string ReadString(BinaryReader reader)
        {
            StringBuilder builder = new StringBuilder();
            char c;
            while ((c = reader.ReadChar()) != 0)
                builder.Append(c);
            return builder.ToString();
        }

        /// <summary>
        /// Writes ASCII bytes plus a zero terminator. Characters outside ASCII are written as '?'
        /// by Encoding.ASCII.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            writer.Write(bytes);
            writer.Write((byte) 0);
        }

        /// <summary>
        /// Each attribute is laid out as name, type name, int payload size, then payload. Here the
        /// payload is 16 bytes for four ints.
        /// </summary>
        private static void WriteBox2I(BinaryWriter writer, string name, IntRect rect)
        {
            WriteString(writer, name);
            WriteString(writer, Strings2.StringLookup.Decode2(-991085118 << 6 ^ 994979866));
            writer.Write(16);
            writer.Write(rect.MinX);
            writer.Write(rect.MinY);
            writer.Write(rect.MaxX);
            writer.Write(rect.MaxY);
        }

        /// <summary>
        /// The payload is a single zero byte with declared size 1.
        /// </summary>
        private static void WriteNull(BinaryWriter writer, string name)
        {
            WriteString(writer, name);
            WriteString(writer, Strings2.StringLookup.Decode2(-917006296 ^ -917067798));
            writer.Write(1);
            writer.Write((byte) 0);
        }

        /// <summary>
        /// The payload is two floats, 8 bytes.
        /// </summary>
        private static void WriteVector2(BinaryWriter writer, string name, float x, float y)
        {
            WriteString(writer, name);
            WriteString(writer, Strings2.StringLookup.Decode2(-196457384 ^ -196408080));
            writer.Write(8);
            writer.Write(x);
            writer.Write(y);
        }

        /// <summary>
        /// The payload is one float, 4 bytes.
        /// </summary>
        private static void WriteFloat(BinaryWriter writer, string name, float value)
        {
            WriteString(writer, name);
            WriteString(writer, Strings2.StringLookup.Decode2(-665261343 ^ -665212333));
            writer.Write(4);
            writer.Write(value);
        }

        /// <summary>
        /// The payload is a single zero byte with declared size 1.
        /// </summary>
        private static void WriteLineOrder(BinaryWriter writer, string name)
        {
            WriteString(writer, name);
            WriteString(writer, Strings2.StringLookup.Decode2(unchecked(-298745070 - 203621468) ^ -502317404));
            writer.Write(1);
            writer.Write((byte) 0);
        }

        /// <summary>
        /// Loops until the next character is zero. For each entry it reads the name and the type
        /// int, then skips three ints for the remaining per-channel fields.
        /// </summary>
        private static ChannelInfo[] ReadChannels(BinaryReader reader)
        {
            List<ChannelInfo> channels = new List<ChannelInfo>();
            while (reader.PeekChar() != 0)
            {
                ChannelInfo channel = default(ChannelInfo);
                channel.Name = ReadString(reader);
                channel.PixelType2 = (PixelType) reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                channels.Add(channel);
            }

            // Consumes the zero byte that ends the list.
            reader.ReadByte();
            return channels.ToArray();
        }

        /// <summary>
        /// The declared size counts each name with its terminator, 16 bytes of fields per channel,
        /// and 1 final terminator. For example, R, G, B give 1 + 3 × (2 + 16) = 55. Name.Length
        /// equals the byte count only for ASCII names.
        /// </summary>
        private static void WriteChannels(BinaryWriter writer, string name, ChannelInfo[] channels)
        {
            WriteString(writer, name);
            WriteString(writer, Strings2.StringLookup.Decode2(unchecked(-1652542794 + 99579805) ^ -1553012077));

            int size = 1;
            foreach (ChannelInfo channel in channels)
            {
                size += channel.Name.Length + 1;
                size += 16;
            }

            writer.Write(size);

            foreach (ChannelInfo channel in channels)
            {
                WriteString(writer, channel.Name);
                writer.Write((int) channel.PixelType2);
                // Per channel it writes a zero int, then x and y sampling of 1, which matches the
                // three ints ReadChannels skips.
                writer.Write(0);
                writer.Write(1);
                writer.Write(1);
            }

            writer.Write((byte) 0);
        }

        /// <summary>
        /// Builds the 2×3 converter table. Its layout has to follow the InputType and PixelType
        /// numeric order.
        /// </summary>
        static unsafe ExrConverter()
        {
            conversionTable = new PixelConverter[,]
            {
                {
                    Convert8ToInt,
                    Convert8ToHalf,
                    Convert8ToFloat
                },
                {
                    ConvertFloatToInt,
                    ConvertFloatToHalf,
                    CopyFloatToFloat
                }
            };
        }
    }
}
