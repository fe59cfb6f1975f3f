using WorldCreator3.Assets.Textures;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR8
    {
        /// <summary>
        /// R8 must be the pixel type of Images. Levels of any other type upload nothing.
        /// </summary>
        private Texture CreateDeviceTexture2D(GraphicsDevice gd, ResourceFactory factory)
            => ImageSharpTextureUpload.CreateDeviceTexture2D<R8>(gd, factory, Images, Format);
    }
}
