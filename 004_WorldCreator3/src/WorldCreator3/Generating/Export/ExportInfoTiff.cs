/*
 * Holds the TIFF export settings. The chosen sample Format and the SingleChannel flag map to a GPU
 * pixel format, while Transparency only affects MaxChannels. Normalize is tied through
 * EqualityCheck to Format being Float32.
 */
using Veldrid.ImageSharp;
using Veldrid;
using SettingsControls;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.EqualityChecks;
using SortableList;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoTiff : ITextureExportInfo
{
    public ExportFormat FileFormat => ExportFormat.Tiff;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;

    /// <summary>
    /// Example: Int16 with SingleChannel gives R16_UNorm, and Float32 without it gives
    /// R32G32B32A32_Float. Any Format value outside the three named cases falls back to
    /// R8G8B8A8_UNorm.
    /// </summary>
    public PixelFormat PixelFormat =>
        Format switch
        {
            TiffExportFormat.Int8 => (SingleChannel ? PixelFormat.R8_UNorm : PixelFormat.R8_G8_B8_A8_UNorm),
            TiffExportFormat.Int16 => (SingleChannel ? PixelFormat.R16_UNorm : PixelFormat.R16_G16_B16_A16_UNorm),
            TiffExportFormat.Float32 => (SingleChannel ? PixelFormat.R32_Float : PixelFormat.R32_G32_B32_A32_Float),
            _ => PixelFormat.R8_G8_B8_A8_UNorm
        };

    /// <summary>
    /// The multi-channel pixel formats above always have four components; this value caps how many
    /// are used, so it is three unless Transparency is on.
    /// </summary>
    public int MaxChannels => SingleChannel ? 1 : Transparency ? 4 : 3;
    [SortableList("Format", PropertyChangedType.Nothing, true)] public TiffExportFormat Format { get; set; }
    [EqualityCheck("Format", TiffExportFormat.Float32)]
    public bool Normalize { get; set; }
    [MemberNameControl("SingleChannel", PropertyChangedType.Nothing)] public bool SingleChannel { get; set; }
    [MemberNameControl("Compression", PropertyChangedType.Nothing)] public bool Compression { get; set; }
    [MemberNameControl("Transparency", PropertyChangedType.Nothing)] public bool Transparency { get; set; }
    public bool WritesMesh => false;
    public string Extension => ".tif";

    public override string ToString() => "Tiff";
}
