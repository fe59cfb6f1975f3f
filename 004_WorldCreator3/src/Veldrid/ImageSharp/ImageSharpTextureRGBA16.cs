using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Veldrid.ImageSharp
{
    /// <summary>
    /// Any image file ImageSharp reads, as 16-bit RGBA, so 16-bit files keep their precision.
    /// </summary>
    public class ImageSharpTextureRGBA16 : IImageSharpTexture
    {
        private readonly Image[] _images;
        public Image[] Images => _images;

        /// <summary>
        /// Defaults to building a mip chain.
        /// </summary>
        public ImageSharpTextureRGBA16(Stream stream, bool mipmap = true)
        {
            var image = Image.Load<Rgba64>(stream);
            _images = mipmap ? MipmapHelper.GenerateMipmaps(image) : new[] { image };
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
            => ImageSharpTextureUpload.CreateDeviceTexture2D<Rgba64>(gd, factory, _images, PixelFormat.R16_G16_B16_A16_UNorm);
    }
}
