using SixLabors.ImageSharp.PixelFormats;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureExr
    {
        /// <summary>
        /// False when the level is not an Image&lt;T&gt;, and nothing is written then. T must match
        /// the loaded pixels.
        /// </summary>
        private bool Create<T>(GraphicsDevice gd, Texture texture, int level) where T : unmanaged, IPixel<T>
            => ImageSharpTextureUpload.UploadLevel<T>(gd, texture, Images[level], level);
    }
}
