/*
 * Loads the first part of an OpenEXR stream into a single-channel float texture for Veldrid. The
 * constructor reads the header and rewinds the stream to read the pixel data. It then copies the
 * first float channel (as R32_Float), or else the first half channel (as R16_Float), into one
 * ImageSharp image, which may be expanded into a mip chain; any other layout throws. Format, pixel
 * size and images are fixed at construction. CreateDeviceTexture later walks the stored levels,
 * choosing the upload path by the array's pixel type, to fill a sampled GPU texture.
 */
using SharpEXR;
using SharpEXR.AttributeTypes;
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using WorldCreator3.Assets.Textures;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureExr : IImageSharpTexture
    {
        /// <summary>
        /// Level 0 is the full-size image and later entries are mip levels, so Width, Height and
        /// MipLevels are all read from this array.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly SixLabors.ImageSharp.Image[] _images;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly PixelFormat _format;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly uint _pixelSizeInBytes;
        public SixLabors.ImageSharp.Image[] Images { get => _images; }
        public uint Width => (uint)Images[0].Width;
        public uint Height => (uint)Images[0].Height;
        public PixelFormat Format => _format;

        public uint PixelSizeInBytes => _pixelSizeInBytes;

        public uint MipLevels => (uint)Images.Length;

        public unsafe ImageSharpTextureExr(Stream s, bool mipmap)
        {
            using var reader = new EXRReader(s, true);
            var exrFile = EXRFile.FromReader(reader);
            if (exrFile == null || exrFile.Parts.Count == 0)
            {
                throw new Exception("Failed to load EXR: Unknown structure.");
            }

            var part = exrFile.Parts[0];
            // Reading the header advanced the stream, so it is rewound before the part reads its
            // pixel data from the start.
            s.Position = 0;
            part.Open(s);

            uint width = (uint)part.DataWindow.Width;
            uint height = (uint)part.DataWindow.Height;

            var mipLevels = TextureHelper.ComputeMipLevels(width, height);

            var config = SixLabors.ImageSharp.Configuration.Default.Clone();
            // Requests one contiguous pixel buffer so that DangerousTryGetSinglePixelMemory below
            // can expose every pixel as a single block for Marshal.Copy.
            config.PreferContiguousImageBuffers = true;

            SixLabors.ImageSharp.Image[] mipChain;
            // Float channels win when a part has both kinds, and only the first channel of the
            // chosen kind is copied, so a multi-channel file loads as that one channel.
            if (part.FloatChannels.Count > 0)
            {
                _format = PixelFormat.R32_Float;
                _pixelSizeInBytes = 4;

                var image = new SixLabors.ImageSharp.Image<R32>(config, (int)width, (int)height);
                if (image.DangerousTryGetSinglePixelMemory(out var imageData))
                {
                    using (var h = imageData.Pin())
                    {
                        var data = part.FloatChannels.First().Value;
                        // Counts here are floats, one per R32 pixel; Math.Min keeps a longer
                        // channel array from writing past the image, e.g. 1,000,000 values into a
                        // 512×512 image copies 262,144.
                        Marshal.Copy(data, 0, new IntPtr(h.Pointer), Math.Min(data.Length, imageData.Length));

                        mipChain = mipmap ? MipmapHelper.GenerateMipmaps(image) : new SixLabors.ImageSharp.Image<R32>[] { image };
                        _images = mipChain;
                    }
                }
            }
            else if (part.HalfChannels.Count > 0)
            {
                _format = PixelFormat.R16_Float;
                _pixelSizeInBytes = 2;

                var image = new SixLabors.ImageSharp.Image<R16F>(config, (int)width, (int)height);
                if (image.DangerousTryGetSinglePixelMemory(out var imageData))
                {
                    using (var h = imageData.Pin())
                    {
                        // Reinterprets each half's 16 bits as a short, so the raw bit patterns
                        // rather than converted numbers land in the R16F pixels.
                        var data = part.HalfChannels.First().Value.Convert(half => *(short*)&half).ToArray();
                        Marshal.Copy(data, 0, new IntPtr(h.Pointer), Math.Min(data.Length, imageData.Length));

                        mipChain = mipmap ? MipmapHelper.GenerateMipmaps(image) : new SixLabors.ImageSharp.Image<R16F>[] { image };
                        _images = mipChain;
                    }
                }
            }
            else
            {
                // The part is closed on this failure path as well as after either successful
                // branch.
                part.Close();
                throw new Exception("Failed to load EXR: Unknown pixelformat.");
            }
            part.Close();
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
        {
            return CreateDeviceTexture2D(gd, factory);
        }

        private Texture CreateDeviceTexture2D(GraphicsDevice gd, ResourceFactory factory)
        {
            // The texture takes its size from level 0 and its level count from the image array;
            // each level is then filled by the Create<T> overload chosen by the array's runtime
            // pixel type.
            var texture = factory.CreateTexture(TextureDescription.Texture2D(
                Width, Height, MipLevels, 1, Format,
                TextureUsage.Sampled));

            for (int i = 0; i < MipLevels; i++)
            {
                bool created = false;
                if (Images is SixLabors.ImageSharp.Image<R32>[])
                {
                    created = Create<R32>(gd, texture, i);
                }

                else if (Images is SixLabors.ImageSharp.Image<R16F>[])
                {
                    created = Create<R16F>(gd, texture, i);
                }

                // If neither pixel type matched or a level reported failure, the error is logged
                // and the texture is returned as is, without attempting the remaining levels.
                if (!created)
                {
                    Logger.Log("Failed to load EXR!", LogType.Error);
                    return texture;
                }
            }
            return texture;
        }
    }
}
