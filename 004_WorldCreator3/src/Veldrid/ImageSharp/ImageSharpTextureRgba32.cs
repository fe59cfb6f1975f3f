using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Veldrid.ImageSharp
{
    /// <summary>
    /// Any image file ImageSharp reads, as 8-bit RGBA.
    /// </summary>
    public class ImageSharpTextureRgba32 : IImageSharpTexture
    {
        private readonly Image[] _images;
        private readonly PixelFormat _format;
        public Image[] Images => _images;

        /// <summary>
        /// Builds a mip chain, with srgb off.
        /// </summary>
        public ImageSharpTextureRgba32(string path) : this(Image.Load<Rgba32>(path), true, false)
        {
        }

        public ImageSharpTextureRgba32(Stream stream, bool mipmap, bool srgb) : this(Image.Load<Rgba32>(stream), mipmap, srgb)
        {
        }

        public ImageSharpTextureRgba32(Image<Rgba32> image, bool mipmap, bool srgb)
        {
            // With srgb on, sampling decodes the bytes to linear. With it off, the bytes are read
            // as they are.
            _format = srgb ? PixelFormat.R8_G8_B8_A8_UNorm_SRgb : PixelFormat.R8_G8_B8_A8_UNorm;
            // Without mipmap the texture has one level. Image is kept as level 0 either way.
            _images = mipmap ? MipmapHelper.GenerateMipmaps(image) : new[] { image };
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
            => ImageSharpTextureUpload.CreateDeviceTexture2D<Rgba32>(gd, factory, _images, _format);
    }
}
