using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR16f
    {
        /// <summary>
        /// Load&lt;HalfSingle&gt; converts any readable file to one half-float channel per pixel.
        /// </summary>
        public ImageSharpTextureR16f(string path) : this(Image.Load<HalfSingle>(path))
        {
        }

        private Texture CreateDeviceTexture2D(GraphicsDevice gd, ResourceFactory factory)
            => ImageSharpTextureUpload.CreateDeviceTexture2D<HalfSingle>(gd, factory, Images, Format);
    }
}
