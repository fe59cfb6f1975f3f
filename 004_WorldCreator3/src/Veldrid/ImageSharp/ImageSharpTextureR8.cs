/*
 * Wraps an 8-bit single-channel ImageSharp image, optionally expanded into a mip chain, for an
 * R8_UNorm Veldrid texture; the image array holds the full-size level first, and width, height and
 * level count are read from it.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using WorldCreator3.Assets.Textures;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR8 : IImageSharpTexture
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Image[] _images;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly PixelFormat _format;
        public Image[] Images { get => _images; }
        public uint Width => (uint)Images[0].Width;
        public uint Height => (uint)Images[0].Height;
        public PixelFormat Format => _format;
        /// <summary>
        /// One byte per pixel for R8_UNorm.
        /// </summary>
        public uint PixelSizeInBytes { get => sizeof(byte); }
        public uint MipLevels { get => (uint)Images.Length; }

        /// <summary>
        /// Builds mipmaps unless told otherwise and forwards to the three-argument constructor.
        /// </summary>
        public ImageSharpTextureR8(
            Image<R8> image,
            bool mipmap = true) : this(image, mipmap, false)
        {
        }

        public ImageSharpTextureR8(
            Image<R8> image,
            bool mipmap,
            bool srgb)
        {
            _format = PixelFormat.R8_UNorm;

            if (mipmap)
            {
                _images = MipmapHelper.GenerateMipmaps(image);
            }
            else
            {
                _images = new Image<R8>[] { image };
            }
        }

        /// <summary>
        /// Example: 640×480 has floor(log2 640) of 9, so 10 levels.
        /// </summary>
        public static int ComputeMipLevels(int width, int height)
        {
            return 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2));
        }

        /// <summary>
        /// GetDimension(480, 4) steps 480→240→120→60→30; results below 1 are clamped to 1.
        /// </summary>
        public static int GetDimension(int largestLevelDimension, int mipLevel)
        {
            int ret = largestLevelDimension;
            for (int i = 0; i < mipLevel; i++)
            {
                ret /= 2;
            }
            return Math.Max(1, ret);
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
        {
            return CreateDeviceTexture2D(gd, factory);
        }
    }
}
