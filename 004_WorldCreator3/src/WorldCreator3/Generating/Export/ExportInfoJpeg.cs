/*
 * Holds the JPEG export settings. SingleChannel picks R8_UNorm with one channel; otherwise the
 * format is R8G8B8A8_UNorm capped at three channels, so alpha is not counted.
 */
using System.Text.Json.Serialization;
using Veldrid;
using SettingsControls;
using Tuning;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoJpeg : ITextureExportInfo
{
    public ExportFormat FileFormat => ExportFormat.Jpeg;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;
    public PixelFormat PixelFormat => SingleChannel ? PixelFormat.R8_UNorm : PixelFormat.R8_G8_B8_A8_UNorm;
    public int MaxChannels => SingleChannel ? 1 : 3;
    /// <summary>
    /// Quality is an int set through a slider that ranges from 0 to 100.
    /// </summary>
    [RangeSliderControl(0f, 100f, false, "Quality", PropertyChangedType.Nothing)] public int Quality { get; set; }
    [MemberNameControl("SingleChannel", PropertyChangedType.Nothing)] public bool SingleChannel { get; set; }
    public bool WritesMesh => false;
    public string Extension => ".jpg";

    public override string ToString() => "Jpeg";
}
