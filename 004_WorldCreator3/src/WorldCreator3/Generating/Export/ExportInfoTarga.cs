/*
 * Holds the Targa export settings. SingleChannel selects R8_UNorm and one channel; otherwise the
 * format is R8G8B8A8_UNorm with four channels. Compression is a separate bool setting.
 */
using Veldrid;
using SettingsControls;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoTarga : ITextureExportInfo
{
    public ExportFormat FileFormat => ExportFormat.Targa;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;
    public PixelFormat PixelFormat => SingleChannel ? PixelFormat.R8_UNorm : PixelFormat.R8_G8_B8_A8_UNorm;
    [MemberNameControl("SingleChannel", PropertyChangedType.Nothing)] public bool SingleChannel { get; set; }
    [MemberNameControl("Compression", PropertyChangedType.Nothing)] public bool Compression { get; set; }
    /// <summary>
    /// There is no transparency switch here, so the multi-channel case always counts alpha as the
    /// fourth channel.
    /// </summary>
    public int MaxChannels => SingleChannel ? 1 : 4;
    public bool WritesMesh => false;
    public string Extension => ".tga";

    public override string ToString() => "Targa";
}
