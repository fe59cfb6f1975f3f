using WorldCreator3.Assets.Textures;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR16
    {
        /// <summary>
        /// R16 must be the pixel type of Images. Levels of any other type upload nothing.
        /// </summary>
        private Texture CreateDeviceTexture2D(GraphicsDevice gd, ResourceFactory factory)
            => ImageSharpTextureUpload.CreateDeviceTexture2D<R16>(gd, factory, Images, Format);
    }
}
