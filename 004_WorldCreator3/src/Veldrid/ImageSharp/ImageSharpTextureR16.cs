/*
 * Wraps a 16-bit unsigned-normalized single-channel ImageSharp image, optionally expanded into a
 * mip chain, as the source for an R16_UNorm Veldrid texture; width, height and level count are
 * read from the stored image array.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using WorldCreator3.Assets.Textures;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR16 : IImageSharpTexture
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Image[] _images;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly PixelFormat _format;
        public Image[] Images { get => _images; }
        public uint Width => (uint)Images[0].Width;
        public uint Height => (uint)Images[0].Height;
        public PixelFormat Format => _format;
        public uint PixelSizeInBytes { get => 2; }
        public uint MipLevels { get => (uint)Images.Length; }

        /// <summary>
        /// Defaults to building a mip chain and forwards to the three-argument constructor.
        /// </summary>
        public ImageSharpTextureR16(
            Image<R16> image,
            bool mipmap = true) : this(image, mipmap, false)
        {
        }

        public ImageSharpTextureR16(
            Image<R16> image,
            bool mipmap,
            bool srgb)
        {
            _format = PixelFormat.R16_UNorm;

            if (mipmap)
            {
                _images = MipmapHelper.GenerateMipmaps(image);
            }
            else
            {
                _images = new Image<R16>[] { image };
            }
        }

        /// <summary>
        /// Counts levels down to 1×1 from the larger side: for 1024×512, log2(1024) is 10, giving
        /// 11 levels; for 300×200, floor(log2 300) is 8, giving 9.
        /// </summary>
        public static int ComputeMipLevels(int width, int height)
        {
            return 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2));
        }

        /// <summary>
        /// Halves with integer division once per level and clamps at 1, so GetDimension(1024, 3) is
        /// 128 and GetDimension(5, 4) steps 5→2→1→0→0 and returns 1.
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
