/*
 * Wraps a 32-bit float single-channel ImageSharp image, optionally expanded into a mip chain, for
 * an R32_Float Veldrid texture; width, height and level count come from the stored image array,
 * with the full-size image at index 0.
 */
using SixLabors.ImageSharp;
using WorldCreator3.Assets.Textures;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR32f : IImageSharpTexture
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
        /// Four bytes per pixel, one float per R32 pixel.
        /// </summary>
        public uint PixelSizeInBytes { get => sizeof(float); }
        public uint MipLevels { get => (uint)Images.Length; }

        /// <summary>
        /// Defaults to building a mip chain and forwards to the three-argument constructor.
        /// </summary>
        public ImageSharpTextureR32f(
            Image<R32> image,
            bool mipmap = true) : this(image, mipmap, false)
        {
        }

        public ImageSharpTextureR32f(
            Image<R32> image,
            bool mipmap,
            bool srgb)
        {
            _format = PixelFormat.R32_Float;

            if (mipmap)
            {
                _images = MipmapHelper.GenerateMipmaps(image);
            }
            else
            {
                _images = new Image<R32>[] { image };
            }
        }

        /// <summary>
        /// One level per halving of the larger side plus the base: 4096×4096 gives 1 + 12 = 13
        /// levels, and 1×1 gives 1.
        /// </summary>
        public static int ComputeMipLevels(int width, int height)
        {
            return 1 + (int)System.Math.Floor(System.Math.Log(System.Math.Max(width, height), 2));
        }

        /// <summary>
        /// Integer halving per level, never below 1: GetDimension(300, 3) steps 300→150→75→37.
        /// </summary>
        public static int GetDimension(int largestLevelDimension, int mipLevel)
        {
            int ret = largestLevelDimension;
            for (int i = 0; i < mipLevel; i++)
            {
                ret /= 2;
            }
            return System.Math.Max(1, ret);
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
        {
            return CreateDeviceTexture2D(gd, factory);
        }
    }
}
