/*
 * Writes a rectangle of a GPU texture to an image file on a background task: PNG, JPEG, Targa or
 * BMP through ImageSharp, TIFF or headerless raw data through the row converters, or EXR through
 * ExrConverter. SaveInBackground copies the region into a staging texture, maps it for reading and
 * checks that the path opens for writing. It then starts a task that picks a writer from the
 * export info's file format. Every writer reads pixels straight from the mapped memory carried in
 * an ExportData, and the task unmaps and disposes the staging texture once the writer returns.
 * ImageSharp writers are generic methods built by reflection per pair of source and requested
 * pixel format, then cached in Methods under lockObj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BitMiracle.LibTiff.Classic;
using Dispatch;
using ExrTexture;
using GeoTiffExport;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tga;
using SixLabors.ImageSharp.PixelFormats;
using Veldrid;
using WorldCreator3.Assets.Textures;
using WorldCreator3.Util.Extensions;
using static WorldCreator3.Util.Extensions.IntExtensions;

namespace WorldCreator3.Generating.Export
{
    public static class TextureExporter
    {
        // The using static above does not bring the extension into plain calls.
        private static int Min(int value, int other) => IntExtensions.Min(value, other);
        /// <summary>
        /// Signature shared by the row converters. Each converter runs an outer loop of `height`
        /// iterations. Iteration n starts reading at element n*srcRowPitch*pixelSize and writing at
        /// element n*width*dstRowPitch, then moves `width` consecutive elements. SaveRaw passes the
        /// texture width as `height` and a channel count as `width`, so the outer loop walks the
        /// pixels of one row and the inner loop walks channels. Elements are counted in the units
        /// of each converter's pointer casts, so a float source is indexed in floats, not bytes.
        /// </summary>
        private unsafe delegate void RowConverter(byte* srcPointer, byte* dstPtr, int height, int width,
            int srcRowPitch, int dstRowPitch, int pixelSize);

        /// <summary>
        /// Returns null with error set when the file can't be opened for writing; otherwise error
        /// is null and the returned task writes the file. The source row is computed as Height -
        /// rect.Y - rect.Height, so a 256-row rect at Y 0 of a 1024-row texture copies rows 768 to
        /// 1023. index becomes ExportData.LayerIndex and selects which group of array layers some
        /// writers export.
        /// </summary>
        public static Task SaveInBackground(this Texture texture, string path, uint index, IExportPipeline pipeline,
            ITextureExportInfo info,
            CancellationToken cancelToken,
            IProgressItem progressItem, Veldrid.Rectangle rect, out string error)
        {
            var graphics = WorldCreator.Renderer.Graphics;
            var commandList = WorldCreator.Renderer.MainCommandList;
            WorldCreator.Renderer.FlushCommandsAndWait(commandList, true, true);

            // Same size as the rect, with all array layers and the source format; Staging usage is
            // what allows Map to read it on the CPU.
            Texture materialsTexture =
                graphics.ResourceFactory.CreateTexture(
                    TextureDescription.Texture2D((uint)rect.Width, (uint)rect.Height, 1,
                        texture.ArrayLayers, texture.Format, TextureUsage.Staging));

            commandList.CopyTexture(
                texture,
                (uint)rect.X,
                (uint)(texture.Height - rect.Y - rect.Height),
                0,
                0,
                0,
                materialsTexture, 0, 0, 0, 0, 0,
                (uint)rect.Width,
                (uint)rect.Height, 1, texture.ArrayLayers);
            // Waiting here makes the copy complete before Map reads the staging texture; mapping
            // earlier could read data the GPU has not yet written.
            WorldCreator.Renderer.FlushCommandsAndWait(commandList, true, false);

            // The mapping outlives this method: the background Callback reads through it and
            // unmaps it at the end.
            MappedResource mappedResource = graphics.Map(materialsTexture, MapMode.Read);
            try
            {
                // Creating and then opening for write checks the path before any work is queued.
                // FileMode.Open does not truncate an existing file, and the empty file created
                // here stays in place for the writer to replace.
                if (!File.Exists(path)) File.Create(path)?.Dispose();
                using (File.Open(path, FileMode.Open, FileAccess.Write))
                {
                }
            }
            catch (Exception e)
            {
                // No task runs on this path, so the staging texture is released here and the
                // progress item is finished.
                error =
                    string.Format(Properties.Strings.Error_OpenFileWriting, path);
                graphics.Unmap(materialsTexture);
                materialsTexture.Dispose();
                progressItem.Finish();
                return null;
            }

            error = null;
            ExportData exportData = new ExportData()
            {
                SourceTexture = materialsTexture,
                FilePath = path,
                LayerIndex = index,
                Pipeline = pipeline,
                CancelToken = cancelToken,
                ExportInfo = info,
                MappedData = mappedResource,
                ProgressItem = progressItem
            };

            // Runs on a thread-pool task. A file format matching none of the branches writes
            // nothing, but the staging texture is still unmapped and disposed.
            void Callback()
            {
                ExportFormat format = info.FileFormat;
                if (format == ExportFormat.Png || format == ExportFormat.Jpeg || format == ExportFormat.Targa ||
                    format == ExportFormat.Bmp)
                {
                    Action<ExportData> func;
                    // Lookup and insertion happen under one lock, since several exports can build
                    // delegates at the same time.
                    lock (lockObj)
                    {
                        if (!Methods.TryGetValue((materialsTexture.Format, info.PixelFormat), out func))
                        {
                            // TSrc comes from the staging texture format. An R32_Float source is
                            // always written as R16, whatever pixel format was requested; the
                            // cache key still holds the requested format.
                            Type t1 = GetPixelType(materialsTexture.Format);
                            Type t2 = GetPixelType(materialsTexture.Format ==
                                                   PixelFormat.R32_Float
                                ? PixelFormat.R16_UNorm
                                : info.PixelFormat);
                            // MakeGenericMethod takes type arguments in declaration order, so t2
                            // becomes TDst and t1 becomes TSrc.
                            func = typeof(TextureExporter)
                                .GetMethod(nameof(SaveWithImageSharp), System.Reflection.BindingFlags.NonPublic |
                                                                       System.Reflection.BindingFlags.Static)
                                .MakeGenericMethod(t2, t1).CreateDelegate<Action<ExportData>>();
                            Methods.Add((materialsTexture.Format, info.PixelFormat), func);
                        }
                    }

                    // Called outside the lock, so exports of different textures encode in
                    // parallel.
                    func(exportData);
                }
                else if (format == ExportFormat.Tiff || format == ExportFormat.Raw)
                {
                    // TIFF and raw share one path; the flag picks the GeoTiff writer and fixes the
                    // byte order to little-endian.
                    SaveRaw(exportData, info.FileFormat == ExportFormat.Tiff);
                }
                else if (format == ExportFormat.Exr)
                {
                    SaveExr(exportData);
                }

                // Also reached when a writer returned early on cancellation.
                graphics.Unmap(materialsTexture);
                materialsTexture.Dispose();
            }

            // The token is passed to StartNew as well, so a token already cancelled when the task
            // starts keeps Callback from running.
            return Task.Factory.StartNew(Callback, cancelToken);
        }

        /// <summary>
        /// Expands 8-bit normalized values to floats in 0..1, e.g. 255 becomes 1.0 and 51 becomes
        /// 0.2. The source is indexed in bytes, the destination in floats.
        /// </summary>
        private static unsafe void ByteToFloat(byte* srcPointer, byte* dstPtr, int height, int width, int srcRowPitch,
            int dstRowPitch, int pixelSize)
        {
            float* floatPtr = (float*)dstPtr;
            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    floatPtr[dstRowStart++] = srcPointer[sourceRowStart++] / 255f;
                }
            }
        }

        /// <summary>
        /// Scales value/255 by 65535 and rounds through RoundInt, so 255 maps to 65535 and 0 to 0.
        /// </summary>
        private static unsafe void ByteToUShort(byte* srcPointer, byte* dstPtr, int height, int width, int srcRowPitch,
            int dstRowPitch, int pixelSize)
        {
            ushort* ptr = (ushort*)dstPtr;
            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    ptr[dstRowStart++] =
                        (ushort)FloatExtensions.RoundInt(srcPointer[sourceRowStart++] / 255f * ushort.MaxValue);
                }
            }
        }

        /// <summary>
        /// Plain byte copy. SaveRaw uses it for both byte orders, since a single byte has no order.
        /// </summary>
        private static unsafe void CopyBytes(byte* srcPointer, byte* dstPtr, int height, int width, int srcRowPitch,
            int dstRowPitch, int pixelSize)
        {
            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    dstPtr[dstRowStart++] = srcPointer[sourceRowStart++];
                }
            }
        }

        /// <summary>
        /// Both sides are indexed in floats. SaveRaw uses it to drop alpha from RGBA float textures
        /// by reading from every fourth float and writing three per pixel.
        /// </summary>
        private static unsafe void CopyFloats(byte* srcPointer, byte* dstPtr, int height, int width, int srcRowPitch,
            int dstRowPitch, int pixelSize)
        {
            float* ptr = (float*)srcPointer;
            float* ptr2 = (float*)dstPtr;

            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    ptr2[dstRowStart++] = ptr[sourceRowStart++];
                }
            }
        }

        /// <summary>
        /// Scales by 65535 and truncates with the cast, so 0.5 becomes 32767.
        /// </summary>
        private static unsafe void FloatToUShort(byte* srcPointer, byte* dstPtr, int height, int width, int srcRowPitch,
            int dstRowPitch, int pixelSize)
        {
            ushort* shortPtr = (ushort*)dstPtr;
            float* floatPtr = (float*)srcPointer;

            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    shortPtr[dstRowStart++] = (ushort)(floatPtr[sourceRowStart++] * ushort.MaxValue);
                }
            }
        }

        /// <summary>
        /// Scales by 255 and truncates with the cast, so 0.5 becomes 127 and 1.0 becomes 255.
        /// </summary>
        private static unsafe void FloatToByte(byte* srcPointer, byte* dstPtr, int height, int width, int srcRowPitch,
            int dstRowPitch, int pixelSize)
        {
            float* ptr = (float*)srcPointer;
            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    dstPtr[dstRowStart++] = (byte)(ptr[sourceRowStart++] * 255);
                }
            }
        }

        /// <summary>
        /// Same values as ByteToFloat, but each float's four bytes are written in reverse memory
        /// order, which is big-endian on a little-endian host. dstRowStart counts floats, so it is
        /// multiplied by 4 to address bytes.
        /// </summary>
        private static unsafe void ByteToFloatBigEndian(byte* srcPointer, byte* dstPtr, int height, int width,
            int srcRowPitch, int dstRowPitch, int pixelSize)
        {
            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    var src = srcPointer[sourceRowStart++] / 255f;
                    var dstPos = (dstRowStart) * 4;
                    dstPtr[dstPos] = ((byte*)&src)[3];
                    dstPtr[dstPos + 1] = ((byte*)&src)[2];
                    dstPtr[dstPos + 2] = ((byte*)&src)[1];
                    dstPtr[dstPos + 3] = ((byte*)&src)[0];
                    dstRowStart++;
                }
            }
        }

        /// <summary>
        /// Same values as ByteToUShort; the two bytes of each ushort are swapped in memory, giving
        /// the high byte first on a little-endian host.
        /// </summary>
        private static unsafe void ByteToUShortBigEndian(byte* srcPointer, byte* dstPtr, int height, int width,
            int srcRowPitch, int dstRowPitch, int pixelSize)
        {
            for (int row = 0; row < height; row++)
            {
                int sourceRowStart = row * srcRowPitch * pixelSize;
                int dstRowStart = row * width * dstRowPitch;

                for (int col = 0; col < width; col++)
                {
                    ushort src =
                        (ushort)FloatExtensions.RoundInt(srcPointer[sourceRowStart++] / 255f * ushort.MaxValue);
                    var dstPos = dstRowStart * 2;
                    dstPtr[dstPos] = ((byte*)&src)[1];
                    dstPtr[dstPos + 1] = ((byte*)&src)[0];
                    dstRowStart++;
                }
            }
        }

        /// <summary>
        /// Copies floats while reversing the four bytes of each. Both positions count floats and
        /// are multiplied by 4 to reach byte offsets.
        /// </summary>
        private static unsafe void CopyFloatsBigEndian(byte* srcPointer, byte* dstPtr, int height, int width,
            int srcRowPitch, int dstRowPitch, int pixelSize)
        {
            byte* src = srcPointer;
            byte* dst = dstPtr;

            for (int row = 0; row < height; row++)
            {
                var sourceRowStart = row * srcRowPitch * pixelSize;
                var destinationStart = row * width * dstRowPitch;
                for (int i = 0; i < width; i++)
                {
                    int pos = destinationStart * 4;
                    int sourcePos = sourceRowStart * 4;
                    dst[pos + 3] = src[sourcePos];
                    dst[pos + 2] = src[sourcePos + 1];
                    dst[pos + 1] = src[sourcePos + 2];
                    dst[pos] = src[sourcePos + 3];
                    destinationStart++;
                    sourceRowStart++;
                }
            }
        }

        /// <summary>
        /// The byte order comes from shifts rather than memory layout, so the high byte is written
        /// first on any host. Values go through RoundInt rather than a truncating cast.
        /// </summary>
        private static unsafe void FloatToUShortBigEndian(byte* srcPointer, byte* dstPtr, int height, int width,
            int srcRowPitch, int dstRowPitch, int pixelSize)
        {
            float* passed = (float*)srcPointer;

            for (int row = 0; row < height; row++)
            {
                var sourceRowStart = row * srcRowPitch * pixelSize;
                var destinationStart = row * width * dstRowPitch;
                for (int i = 0; i < width; i++)
                {
                    ushort src = (ushort)FloatExtensions.RoundInt(passed[sourceRowStart++] * ushort.MaxValue);
                    var pos = destinationStart * 2;
                    dstPtr[pos + 1] = (byte)(src & 0xFF);
                    dstPtr[pos] = (byte)((src >> 8) & 0xFF);
                    destinationStart++;
                }
            }
        }

        /// <summary>
        /// One-byte output has no order, so this produces the same bytes as FloatToByte.
        /// </summary>
        private static unsafe void FloatToByteBigEndian(byte* srcPointer, byte* dstPtr, int height, int width,
            int srcRowPitch, int dstRowPitch, int pixelSize)
        {
            float* passed = (float*)srcPointer;
            for (int row = 0; row < height; row++)
            {
                var sourceRowStart = row * srcRowPitch * pixelSize;
                var destinationStart = row * width * dstRowPitch;
                for (int i = 0; i < width; i++)
                {
                    dstPtr[destinationStart++] = (byte)(passed[sourceRowStart++] * 255);
                }
            }
        }

        /// <summary>
        /// The layer count is the number of layers left in the selected group, capped at
        /// MaxChannels. With 6 layers, MaxChannels 4 and LayerIndex 1, it is min(min(6 - 4, 6), 4)
        /// = 2 channels starting at layer 1 * min(4, 4) = 4. BitDepth is cast directly to
        /// ExrConverter.PixelType, so the two enums must agree value for value.
        /// </summary>
        private static void SaveExr(ExportData exportData)
        {
            using FileStream file =
                new FileStream(exportData.FilePath, FileMode.Create, FileAccess.Write);
            var texture = exportData.SourceTexture;
            var info = exportData.ExportInfo as ExportInfoExr;
            var chCount = Min(Min((int)texture.ArrayLayers - info.MaxChannels * (int)exportData.LayerIndex, (int)texture.ArrayLayers),
                info.MaxChannels);
            ExrConverter.WriteExr(file, exportData.ProgressItem, exportData.MappedData.Data, texture,
                (ExrConverter.PixelType)info.BitDepth, chCount, exportData.LayerIndex * (uint)Min(info.MaxChannels, 4));
        }

        /// <summary>
        /// Output goes through two delegates, write(row, data, length) and close(), so the
        /// conversion loops don't depend on the container. For raw output they wrap a FileStream
        /// opened below; for TIFF, GeoTiffWriter supplies them once the output channel count is
        /// known. Output rows run from the last mapped row to the first, so the image is flipped
        /// vertically relative to the mapped memory.
        /// </summary>
        private static unsafe void SaveRaw(ExportData exportData, bool tiff)
        {
            Action<int, nint, int> write = null;
            Action close = null;
            bool bigEndian;
            RawBitDepth rawBitDepth;
            bool interLeaved;
            var texture = exportData.SourceTexture;
            // Layers left in the selected group, capped at MaxChannels; the layered R8 path uses
            // it as its channel count.
            var chCount = Min(Min((int)texture.ArrayLayers - exportData.ExportInfo.MaxChannels * (int)exportData.LayerIndex,
                    (int)texture.ArrayLayers),
                exportData.ExportInfo.MaxChannels);
            // Group size used to offset LayerIndex into the array layers, independent of how many
            // layers actually remain.
            int total = exportData.ExportInfo.MaxChannels;
            if (tiff)
            {
                var info = (ExportInfoTiff)exportData.ExportInfo;
                bigEndian = false;
                rawBitDepth = info.Format switch
                {
                    TiffExportFormat.Int8 => RawBitDepth.Int8,
                    TiffExportFormat.Int16 => RawBitDepth.Int16,
                    TiffExportFormat.Float32 => RawBitDepth.Float32,
                    _ => RawBitDepth.Int8
                };
                interLeaved = true;
            }
            else
            {
                var info = exportData.ExportInfo as ExportInfoRaw;
                FileStream fileStream =
                    new FileStream(exportData.FilePath, FileMode.Create,
                        FileAccess.Write);
                bigEndian = info.ByteOrder == RawByteOrder.BigEndian;
                rawBitDepth = info.BitDepth;
                interLeaved = info.Interleaved;
                // The row argument is ignored; rows are appended in the order the loops produce
                // them.
                write = (i, intPtr, len) => fileStream.Write(new Span<byte>(intPtr.ToPointer(), len));
                close = () =>
                {
                    fileStream.Close();
                    fileStream.Dispose();
                };
            }

            exportData.ProgressItem.SetProgress(0);
            byte* ptr = (byte*)exportData.MappedData.Data.ToPointer();
            // Filled by the format switch: pixelSize is source bytes per texel, perPixelSize
            // source elements per pixel, stride the byte offset between channels inside a texel,
            // and srcSize output bytes per pixel in one row buffer. channelSize is the output size
            // of one channel value in the layered path, and perPix tells whether channels sit
            // inside one texel or in separate layers.
            int pixelSize = 0;
            var channelCount = chCount;
            var perPixelSize = 0;
            var stride = 0;
            var srcSize = 0;
            var channelSize = 0;
            bool perPix = true;
            RowConverter action = null;
            // 4-byte texels with alpha dropped, so three channels; srcSize 12, 6 or 3 is three
            // channels of 4, 2 or 1 bytes. Planar output holds one channel per row buffer, so 12
            // becomes 4.
            if (texture.Format == PixelFormat.R8_G8_B8_A8_UNorm)
            {
                pixelSize = 4;
                channelCount = 3;
                perPixelSize = 4;
                switch (rawBitDepth)
                {
                    case RawBitDepth.Float32:
                        if (bigEndian) action = ByteToFloatBigEndian;
                        else action = ByteToFloat;
                        srcSize = 12;
                        break;
                    case RawBitDepth.Int16:
                        if (bigEndian) action = ByteToUShortBigEndian;
                        else action = ByteToUShort;
                        srcSize = 6;
                        break;
                    case RawBitDepth.Int8:
                        if (bigEndian) action = CopyBytes;
                        else action = CopyBytes;
                        srcSize = 3;
                        break;
                }
                channelSize = srcSize;
                stride = 1;
                if (!interLeaved) srcSize /= channelCount;
            }
            else if (texture.Format == PixelFormat.R32_G32_B32_A32_Float)
            {
                // 16-byte float texels with alpha dropped; stride 4 moves one float between
                // channels and perPixelSize 4 steps one texel in floats.
                pixelSize = 16;
                channelCount = 3;
                perPixelSize = 4;
                switch (rawBitDepth)
                {
                    case RawBitDepth.Float32:
                        if (bigEndian) action = CopyFloatsBigEndian;
                        else action = CopyFloats;
                        srcSize = 12;
                        break;
                    case RawBitDepth.Int16:
                        if (bigEndian) action = FloatToUShortBigEndian;
                        else action = FloatToUShort;
                        srcSize = 6;
                        break;
                    case RawBitDepth.Int8:
                        if (bigEndian) action = FloatToByteBigEndian;
                        else action = FloatToByte;
                        srcSize = 3;
                        break;
                }
                channelSize = srcSize;
                stride = 4;
                if (!interLeaved) srcSize /= channelCount;
            }
            else if (texture.Format == PixelFormat.R8_UNorm)
            {
                // Each array layer holds one channel, so chCount is kept as the channel count.
                // Interleaved rows carry every channel, so srcSize is multiplied: three Float32
                // channels give 12 bytes per pixel.
                perPix = false;
                pixelSize = 1;
                switch (rawBitDepth)
                {
                    case RawBitDepth.Float32:
                        if (bigEndian) action = ByteToFloatBigEndian;
                        else action = ByteToFloat;
                        srcSize = 4;
                        break;
                    case RawBitDepth.Int16:
                        if (bigEndian) action = ByteToUShortBigEndian;
                        else action = ByteToUShort;
                        srcSize = 2;
                        break;
                    case RawBitDepth.Int8:
                        if (bigEndian) action = CopyBytes;
                        else action = CopyBytes;
                        srcSize = 1;
                        break;
                }

                channelSize = srcSize;
                stride = 1;
                if (interLeaved) srcSize *= channelCount;
            }
            else if (texture.Format == PixelFormat.R32_Float)
            {
                // One float per texel; with channelCount 1 it goes through the single-channel loop
                // below even when interleaving is on.
                pixelSize = 4;
                channelCount = 1;
                switch (rawBitDepth)
                {
                    case RawBitDepth.Float32:
                        if (bigEndian) action = CopyFloatsBigEndian;
                        else action = CopyFloats;
                        srcSize = 4;
                        break;
                    case RawBitDepth.Int16:
                        if (bigEndian) action = FloatToUShortBigEndian;
                        else action = FloatToUShort;
                        srcSize = 2;
                        break;
                    case RawBitDepth.Int8:
                        if (bigEndian) action = FloatToByteBigEndian;
                        else action = FloatToByte;
                        srcSize = 1;
                        break;
                }

                channelSize = srcSize;
                stride = 4;
                perPixelSize = 1;
            }

            // Opened only after the switch because the TIFF writer needs channelCount; it hands
            // back its row writer through out write.
            if (tiff)
            {
                var info = (ExportInfoTiff)exportData.ExportInfo;
                GeoTiffWriter writer = new GeoTiffWriter();
                writer.OpenForWrite(exportData.FilePath, info.Format, (int)exportData.SourceTexture.Width,
                    (int)exportData.SourceTexture.Height, channelCount,
                    info.Compression ? Compression.DEFLATE : Compression.NONE, out write);
                close = writer.Close2;
            }

            // One output row. An RGBA8 texture exported as interleaved Int16 at 512 pixels wide
            // gives 6 * 512 = 3072 bytes; each write sends the whole buffer.
            byte[] dataGrabber = new byte[srcSize * exportData.SourceTexture.Width];

            // Progress step per row, so the last row of a single pass reports 1.
            var pf = 1f / (texture.Height - 1);
            fixed (byte* dataPtr = dataGrabber)
            {
                if (perPix)
                {
                    // One converter call turns a whole row into interleaved values. Row offsets
                    // use pixelSize * Width, not the mapped RowPitch.
                    if (interLeaved && channelCount > 1)
                    {
                        for (int row = 0; row < texture.Height; row++)
                        {
                            if (exportData.CancelToken.IsCancellationRequested)
                            {
                                break;
                            }

                            exportData.ProgressItem.SetProgress(pf * row);
                            // Width pixels of channelCount values each; the source advances
                            // perPixelSize elements per pixel and the destination channelCount
                            // elements.
                            action(ptr + ((texture.Height - 1u - row) * pixelSize * texture.Width), dataPtr,
                                (int)texture.Width, channelCount, perPixelSize, 1, 1);
                            write(row, new IntPtr(dataPtr), dataGrabber.Length);
                        }
                    }
                    else
                    {
                        // Each channel is a full pass over the rows, so a row is worth
                        // 1/channelCount of the earlier step and pass c starts at c * Height * pf.
                        pf /= channelCount;
                        for (int channel = 0; channel < channelCount; channel++)
                        {
                            for (int row = 0; row < texture.Height; row++)
                            {
                                exportData.ProgressItem.SetProgress(texture.Height * pf * channel + row * pf);
                                if (exportData.CancelToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                // Offsetting by channel * stride bytes starts inside the texel;
                                // the pixelSize argument steps one texel per pixel while the
                                // destination packs one value per pixel. For RGBA8, channel 2
                                // reads bytes 2, 6, 10 and so on of the row.
                                action(ptr + ((texture.Height - 1u - row) * pixelSize * texture.Width) +
                                       channel * stride,
                                    dataPtr, (int)texture.Width, 1, 1, 1, perPixelSize);
                                write(row, new IntPtr(dataPtr), dataGrabber.Length);
                            }
                        }
                    }
                }
                else
                {
                    // Bytes in one array layer. Channel i of group LayerIndex is layer i +
                    // LayerIndex * total, so MaxChannels 4, LayerIndex 1 and i 2 read layer 6.
                    int layer = (int)(texture.Width * texture.Height) * pixelSize;
                    if (interLeaved)
                    {
                        for (int row = 0; row < texture.Height; row++)
                        {
                            exportData.ProgressItem.SetProgress(row * pf);
                            if (exportData.CancelToken.IsCancellationRequested)
                            {
                                break;
                            }

                            for (int i = 0; i < channelCount; i++)
                            {
                                // Channel i starts channelSize * i bytes into the buffer and then
                                // takes every channelCount-th value, so with three Float32
                                // channels channel 0 fills floats 0, 3, 6 and channel 1 fills
                                // floats 1, 4, 7.
                                action(
                                    ptr + ((texture.Height - 1u - row) * pixelSize * (int)texture.Width) +
                                    layer * (i + (long)exportData.LayerIndex * total),
                                    dataPtr + channelSize * i, (int)texture.Width, 1, 1, channelCount, 1);
                            }

                            write(row, new IntPtr(dataPtr), dataGrabber.Length);
                        }
                    }
                    else
                    {
                        pf /= channelCount;
                        for (int channel = 0; channel < channelCount; channel++)
                        {
                            float additional = channel * pf * texture.Height;
                            for (int row = 0; row < texture.Height; row++)
                            {
                                if (exportData.CancelToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                exportData.ProgressItem.SetProgress(additional + pf * row);
                                // One layer per pass; its values are packed back to back in the
                                // row buffer.
                                action(
                                    ptr + ((texture.Height - 1u - row) * pixelSize * (int)texture.Width) +
                                    layer *
                                    (channel + (long)exportData.LayerIndex * total),
                                    dataPtr, (int)texture.Width, 1, 1, 1, 1);
                                write(row, new IntPtr(dataPtr), dataGrabber.Length);
                            }
                        }
                    }
                }
            }

            // Runs after cancellation as well, closing the raw file or TIFF writer before progress
            // is marked finished.
            close();
            exportData.ProgressItem.Finish();
        }

        /// <summary>
        /// Rows are split over one task per processor, each filling its slice of a TDst image, and
        /// the image is encoded afterwards in one step. Cancellation is checked between stages and
        /// in every row.
        /// </summary>
        private static unsafe void SaveWithImageSharp<TDst, TSrc>(ExportData exportData)
            where TDst : unmanaged, IPixel<TDst>
            where TSrc : unmanaged, IPixel<TSrc>
        {
            var texture = exportData.SourceTexture;
            byte* srcPtr = (byte*)exportData.MappedData.Data.ToPointer();
            uint pitch = exportData.MappedData.RowPitch;
            string path = exportData.FilePath;
            ITextureExportInfo info = exportData.ExportInfo;
            var index = exportData.LayerIndex;
            // Set only when 16-bit RGBA was requested; it switches the hand-written copy to ushort
            // components.
            var bit16 = exportData.ExportInfo.PixelFormat == PixelFormat.R16_G16_B16_A16_UNorm;
            exportData.ProgressItem.SetProgress(0.2f);
            if (exportData.CancelToken.IsCancellationRequested) return;
            // The group size is taken from the pipeline's format, cast to ITextureExportInfo, not
            // from exportData.ExportInfo.
            var channelCount = ((ITextureExportInfo)exportData.Pipeline.Format).MaxChannels;
            PixelOperations<TDst> operations = new TDst().CreatePixelOperations();
            var img = new Image<TDst>((int)texture.Width, (int)texture.Height);
            int tasksCount = Environment.ProcessorCount;
            Task[] tasks = new Task[tasksCount];
            // Ceiling split: 1000 rows over 8 tasks give 125 rows each. With 10 rows and 16 tasks,
            // tasks 10 to 15 get start >= end and do no work.
            int heightTask = FloatExtensions.CeilInt((float)texture.Height / tasksCount);
            int totalLayers = (int)texture.ArrayLayers;
            // Components per pixel: bytes per pixel, halved for 16-bit so it counts ushorts.
            // Rgba64 gives 8 / 2 = 4, Rgba32 gives 4.
            int dstPixelSize = img.PixelType.BitsPerPixel / 8;
            if (bit16)
                dstPixelSize = dstPixelSize / 2;
            exportData.ProgressItem.SetProgress(0.5f);
            if (exportData.CancelToken.IsCancellationRequested)
            {
                return;
            }

            for (int i = 0; i < tasksCount; i++)
            {
                var start = i * heightTask;
                var end = Min(start + heightTask, (int)texture.Height);
                tasks[i] = Task.Factory.StartNew(() =>
                    {
                        uint texels = texture.Width * texture.Height;
                        byte** channels = stackalloc byte*[4];
                        for (int j = 0; j < 4; j++)
                        {
                            // Start of layer index * channelCount + j, each layer taken as Width *
                            // Height bytes, one byte per texel.
                            channels[j] = srcPtr + (texels * ((ulong)index * (ulong)channelCount + (ulong)j));
                        }

                        // Layers left in the selected group, capped at channelCount. More than one
                        // means layers are woven into pixel components by hand; otherwise
                        // ImageSharp converts a single layer.
                        int total = Min(totalLayers - channelCount * (int)index, channelCount);
                        if (total > 1)
                        {
                            for (int row = start; row < end; row++)
                            {
                                if (exportData.CancelToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                // Image row Height - 1 - row, which flips the image vertically;
                                // source rows are found through the mapped RowPitch.
                                Span<TDst> data =
                                    img.Frames[0].PixelBuffer.DangerousGetRowSpan((int)texture.Height - 1 - row);
                                fixed (TDst* pixPtr = &data.GetPinnableReference())
                                {
                                    if (bit16)
                                    {
                                        ushort* input = (ushort*)pixPtr;
                                        // Component ch walks the row with step dstPixelSize, so
                                        // layer ch fills component ch of every pixel; components
                                        // with no layer get the maximum value, making alpha fully
                                        // opaque.
                                        for (int ch = 0; ch < dstPixelSize; ch++)
                                        {
                                            int i = ch;
                                            if (ch < total)
                                            {
                                                byte* ptr = channels[ch] + pitch * row;
                                                for (int col = 0; col < texture.Width; col++)
                                                {
                                                    // Truncating byte-to-16-bit scaling: 255 becomes
                                                    // 65535 and 0 stays 0.
                                                    input[i] = (ushort)(ptr[col] / 255f * ushort.MaxValue);
                                                    i += dstPixelSize;
                                                }
                                            }
                                            else
                                            {
                                                for (int col = 0; col < texture.Width; col++)
                                                {
                                                    input[i] = ushort.MaxValue;
                                                    i += dstPixelSize;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        byte* input = (byte*)pixPtr;

                                        for (int ch = 0; ch < dstPixelSize; ch++)
                                        {
                                            int i = ch;
                                            if (ch < total)
                                            {
                                                byte* ptr = channels[ch] + pitch * row;

                                                for (int col = 0; col < texture.Width; col++)
                                                {
                                                    input[i] = ptr[col];
                                                    i += dstPixelSize;
                                                }
                                            }
                                            else
                                            {
                                                for (int col = 0; col < texture.Width; col++)
                                                {
                                                    input[i] = 255;
                                                    i += dstPixelSize;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A single layer is read as a row of TSrc values and converted to TDst
                            // by ImageSharp's pixel operations.
                            for (int row = start; row < end; row++)
                            {
                                if (exportData.CancelToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                Span<TDst> data =
                                    img.Frames[0].PixelBuffer.DangerousGetRowSpan((int)texture.Height - 1 - row);
                                // Starts at the group's first layer plus row * pitch and spans
                                // Width source pixels.
                                ReadOnlySpan<TSrc> srcData = new ReadOnlySpan<TSrc>(
                                    srcPtr + (texels * ((ulong)index * (ulong)channelCount)) +
                                    (pitch * row), (int)texture.Width);
                                operations.From(SixLabors.ImageSharp.Configuration.Default, srcData, data);
                            }
                        }
                    }
                    , exportData.CancelToken);
            }

            try
            {
                // Throws if any task faulted or was cancelled; then progress is completed and no
                // file is written.
                Task.WaitAll(tasks);
            }
            catch (Exception e)
            {
                exportData.ProgressItem.SetProgress(1);
                exportData.ProgressItem.Finish();
                return;
            }

            exportData.ProgressItem.SetProgress(0.75f);
            if (exportData.CancelToken.IsCancellationRequested)
            {
                return;
            }

            // The encoder follows the file format, and each branch casts info to the matching
            // export-info subclass.
            switch (info.FileFormat)
            {
                case ExportFormat.Png:
                    var pngInfo = (ExportInfoPng)info;
                    // 16-bit or 8-bit depth from the info, grayscale for SingleChannel and RGBA
                    // otherwise; Fastest maps to level 1, Smallest to level 9, anything else to
                    // level 6.
                    img.SaveAsPng(path, new PngEncoder
                    {
                        BitDepth = pngInfo.Is16Bit ? PngBitDepth.Bit16 : PngBitDepth.Bit8,
                        TransparentColorMode = PngTransparentColorMode.Preserve,
                        ColorType = pngInfo.SingleChannel ? PngColorType.Grayscale : PngColorType.RgbWithAlpha,
                        CompressionLevel = pngInfo.CompressionLevel switch
                        {
                            ExportInfoPng.Compression.Fastest => PngCompressionLevel.Level1,
                            ExportInfoPng.Compression.Smallest => PngCompressionLevel.Level9,
                            _ => PngCompressionLevel.Level6,
                        },
                    });
                    break;
                case ExportFormat.Jpeg:
                    img.SaveAsJpeg(path, new JpegEncoder
                    {
                        Quality = ((ExportInfoJpeg)info).Quality,
                    });
                    break;
                case ExportFormat.Targa:
                    var targaInfo = (ExportInfoTarga)info;
                    // Always 32 bits per pixel; run-length compression only when the info asks for
                    // it.
                    img.SaveAsTga(path, new TgaEncoder
                    {
                        Compression = targaInfo.Compression
                            ? TgaCompression.RunLength
                            : TgaCompression.None,
                        BitsPerPixel = TgaBitsPerPixel.Pixel32,
                    });

                    break;
                case ExportFormat.Bmp:
                    var bmpInfo = (ExportInfoBmp)info;
                    // Written with the default BMP encoder settings.
                    img.SaveAsBmp(path);
                    break;
            }

            exportData.ProgressItem.SetProgress(1);
            exportData.ProgressItem.Finish();
        }

        /// <summary>
        /// Delegate cache keyed by (staging texture format, requested pixel format); shared by all
        /// exports and accessed only under lockObj.
        /// </summary>
        private static readonly Dictionary<(PixelFormat, PixelFormat), Action<ExportData>> Methods =
            new Dictionary<(PixelFormat, PixelFormat), Action<ExportData>>();

        private static object lockObj = new object();

        /// <summary>
        /// Maps a Veldrid format to the pixel type used as a generic argument for
        /// SaveWithImageSharp. Any other format throws NotImplementedException, which surfaces
        /// inside the export task.
        /// </summary>
        internal static Type GetPixelType(PixelFormat pixelFormat)
        {
            if (pixelFormat == PixelFormat.R8_UNorm) return typeof(R8);
            if (pixelFormat == PixelFormat.R8_G8_B8_A8_UNorm) return typeof(Rgba32);
            if (pixelFormat == PixelFormat.R16_UNorm) return typeof(R16);
            if (pixelFormat == PixelFormat.R32_Float) return typeof(R32);
            if (pixelFormat == PixelFormat.R16_G16_B16_A16_UNorm) return typeof(Rgba64);
            if (pixelFormat == PixelFormat.R32_G32_B32_A32_Float) return typeof(RgbaVector);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Everything a writer needs from SaveInBackground. MappedData is the read mapping of
        /// SourceTexture and stays valid until Callback unmaps it; LayerIndex selects the group of
        /// array layers to export.
        /// </summary>
        internal class ExportData
        {
            public MappedResource MappedData;
            public Texture SourceTexture;
            public string FilePath;
            public uint LayerIndex;
            public IExportPipeline Pipeline;
            public ITextureExportInfo ExportInfo;
            public CancellationToken CancelToken;
            public IProgressItem ProgressItem;
        }
    }
}
