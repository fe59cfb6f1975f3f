using Veldrid;
using SettingsControls;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

/// <summary>
/// Bitmap texture export. Bitmaps carry no alpha here, so the limit is 3 channels on the RGBA
/// render layout.
/// </summary>
internal class ExportInfoBmp : ITextureExportInfo
{
    public ExportFormat FileFormat => ExportFormat.Bmp;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;
    public PixelFormat PixelFormat => SingleChannel ? PixelFormat.R8_UNorm : PixelFormat.R8_G8_B8_A8_UNorm;
    [MemberNameControl("SingleChannel", PropertyChangedType.Nothing)] public bool SingleChannel { get; set; }
    public int MaxChannels => SingleChannel ? 1 : 3;
    public bool WritesMesh => false;
    public string Extension => ".bmp";

    public override string ToString() => "Bmp";
}
