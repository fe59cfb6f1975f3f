using Veldrid;

namespace WorldCreator3.Generating.Export;

public interface ITextureExportInfo : IExportInfo
{
    ExportFormat FileFormat { get; }
    /// <summary>
    /// The format the texture is rendered to before it is written.
    /// </summary>
    PixelFormat PixelFormat { get; }
    int MaxChannels { get; }
}
