using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Veldrid.ImageSharp
{
    /// <summary>
    /// Uploads the levels of an image chain into a sampled 2D texture through UpdateTexture.
    /// </summary>
    internal static class ImageSharpTextureUpload
    {
        public static Texture CreateDeviceTexture2D<T>(GraphicsDevice gd, ResourceFactory factory, Image[] images, PixelFormat format) where T : unmanaged, IPixel<T>
        {
            var texture = factory.CreateTexture(TextureDescription.Texture2D(
                (uint)images[0].Width, (uint)images[0].Height, (uint)images.Length, 1, format,
                TextureUsage.Sampled));
            for (int i = 0; i < images.Length; i++)
            {
                UploadLevel<T>(gd, texture, images[i], i);
            }
            return texture;
        }

        /// <summary>
        /// False when the level does not hold pixels of type T; nothing is written then.
        /// </summary>
        public static bool UploadLevel<T>(GraphicsDevice gd, Texture texture, Image image, int level) where T : unmanaged, IPixel<T>
        {
            if (image is not Image<T> typed)
            {
                return false;
            }
            var pixels = new T[typed.Width * typed.Height];
            typed.CopyPixelDataTo(pixels);
            gd.UpdateTexture(texture, pixels, 0, 0, 0, (uint)typed.Width, (uint)typed.Height, 1, (uint)level, 0);
            return true;
        }
    }
}
