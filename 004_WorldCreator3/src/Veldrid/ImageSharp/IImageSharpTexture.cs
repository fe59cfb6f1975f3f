using SixLabors.ImageSharp;

namespace Veldrid.ImageSharp
{
    /// <summary>
    /// A CPU image with its mip chain, ready to become a device texture. Images[0] is the full
    /// size level.
    /// </summary>
    public interface IImageSharpTexture
    {
        Image[] Images { get; }

        Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory);
    }
}
