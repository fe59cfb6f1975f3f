/*
 * Turns a raw pixel stream into a single-channel texture. RawImporter yields bytes, and the
 * settings' bit depth picks the pixel type, format and pixel size. Create<T> copies those bytes
 * into a new ImageSharp image that may be expanded into a mip chain. CreateDeviceTexture later
 * builds a sampled texture sized from level 0 and fills each level through the Create<T> overload
 * matching the stored array's pixel type.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.IO;
using System.Runtime.InteropServices;
using RawImport;
using WorldCreator3.Assets.Textures;
using WorldCreator3.Generating.Export;
using WorldCreator3.Settings;
using WorldCreator3.Util;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureRaw : IImageSharpTexture
    {
        /// <summary>
        /// Not readonly because the generic Create&lt;T&gt; helper, not the constructor body,
        /// assigns it through the private Images setter.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Image[] _images;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly PixelFormat _format;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly uint _pixelSizeInBytes;
        public Image[] Images { get => _images; private set => _images = value; }
        public uint Width => (uint)Images[0].Width;
        public uint Height => (uint)Images[0].Height;
        public PixelFormat Format => _format;
        public uint PixelSizeInBytes => _pixelSizeInBytes;
        public uint MipLevels { get => (uint)Images.Length; }

        /// <summary>
        /// Copies bytes in memory order with no conversion, so the input must already hold pixels
        /// in T's layout; short input fills only the leading pixels and surplus input is ignored.
        /// </summary>
        private unsafe void Create<T>(byte[] data, int width, int height, bool mipmap) where T : unmanaged, IPixel<T>
        {
            var image = new Image<T>(width, height);
            if (image.DangerousTryGetSinglePixelMemory(out var imageData))
            {
                using (var h = imageData.Pin())
                {
                    // Length is in bytes: an R16 image of 10×100 holds 2,000 bytes, so a
                    // 1,000-byte input copies 1,000 and a 3,000-byte input copies 2,000.
                    int length = (int)Math.Min((long)data.Length, (long)imageData.Length * sizeof(T));
                    Marshal.Copy(data, 0, new IntPtr(h.Pointer), length);
                }
            }
            else
            {
                // When the pixels are not one contiguous block, rows are filled one at a time,
                // each continuing where the previous row's bytes ended, and filling stops once the
                // input runs out.
                int offset = 0;
                image.ProcessPixelRows(accessor =>
                {
                    for (int y = 0; y < accessor.Height && offset < data.Length; y++)
                    {
                        Span<byte> row = MemoryMarshal.AsBytes(accessor.GetRowSpan(y));
                        int count = Math.Min(row.Length, data.Length - offset);
                        data.AsSpan(offset, count).CopyTo(row);
                        offset += count;
                    }
                });
            }

            if (mipmap)
            {
                Images = MipmapHelper.GenerateMipmaps(image);
            }
            else
            {
                Images = new Image<T>[] { image };
            }
        }

        public ImageSharpTextureRaw(
            Stream s,
            bool mipmap,
            RawImportSettings rawImportSettings)
        {
            byte[] data = RawImporter.Raw(s, rawImportSettings);
            // Each bit depth sets format and pixel size before Create<T> runs, since the device
            // texture created later reads both.
            switch (rawImportSettings.BitDepth)
            {
                case RawBitDepth.Int8:
                    _format = PixelFormat.R8_UNorm;
                    _pixelSizeInBytes = sizeof(byte);
                    Create<R8>(data, rawImportSettings.Width, rawImportSettings.Height, mipmap);
                    break;
                case RawBitDepth.Int16:
                    _format = PixelFormat.R16_UNorm;
                    _pixelSizeInBytes = sizeof(short);
                    Create<R16>(data, rawImportSettings.Width, rawImportSettings.Height, mipmap);
                    break;
                case RawBitDepth.Float32:
                    _format = PixelFormat.R32_Float;
                    _pixelSizeInBytes = sizeof(float);
                    Create<R32>(data, rawImportSettings.Width, rawImportSettings.Height, mipmap);
                    break;
            }
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
        {
            return CreateDeviceTexture2D(gd, factory);
        }

        private Texture CreateDeviceTexture2D(GraphicsDevice gd, ResourceFactory factory)
        {
            // The texture takes its size from level 0 and its level count from the image array.
            var texture = factory.CreateTexture(TextureDescription.Texture2D(
                Width, Height, MipLevels, 1, Format,
                TextureUsage.Sampled));

            for (int i = 0; i < MipLevels; i++)
            {
                bool created = false;
                // Pixel types are tested as R32, then R16, then R8; if none matches or a level
                // reports failure, the error is logged and the texture is returned without
                // attempting the remaining levels.
                if (Images is Image<R32>[])
                {
                    created = Create<R32>(gd, texture, i);
                }
                else if (Images is Image<R16>[])
                {
                    created = Create<R16>(gd, texture, i);
                }
                else if (Images is Image<R8>[])
                {
                    created = Create<R8>(gd, texture, i);
                }

                if (!created)
                {
                    Logger.Log("Failed to load Raw!", LogType.Error);
                    return texture;
                }
            }
            return texture;
        }
    }
}
