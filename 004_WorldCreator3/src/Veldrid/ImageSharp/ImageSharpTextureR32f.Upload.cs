using WorldCreator3.Assets.Textures;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR32f
    {
        /// <summary>
        /// R32 must be the pixel type of Images. Levels of any other type upload nothing.
        /// </summary>
        private Texture CreateDeviceTexture2D(GraphicsDevice gd, ResourceFactory factory)
            => ImageSharpTextureUpload.CreateDeviceTexture2D<R32>(gd, factory, Images, Format);
    }
}
