/*
 * Holds the PNG export settings: bit depth, single channel, compression level and transparency.
 * Together these choose the GPU pixel format and the channel count.
 */
using System.Text.Json.Serialization;
using Veldrid.ImageSharp;
using Veldrid;
using SettingsControls;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using SortableList;

namespace WorldCreator3.Generating.Export;

public class ExportInfoPng : ITextureExportInfo
{
    /// <summary>
    /// Choices offered by the CompressionLevel list.
    /// </summary>
    public enum Compression
    {
        Default,
        Smallest,
        Fastest
    }

    public ExportFormat FileFormat => ExportFormat.Png;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;
    /// <summary>
    /// Example: Is16Bit true and SingleChannel false gives R16G16B16A16_UNorm; Is16Bit false and
    /// SingleChannel true gives R8_UNorm.
    /// </summary>
    public PixelFormat PixelFormat => SingleChannel ? (Is16Bit ? PixelFormat.R16_UNorm : PixelFormat.R8_UNorm) : (Is16Bit ? PixelFormat.R16_G16_B16_A16_UNorm : PixelFormat.R8_G8_B8_A8_UNorm);
    /// <summary>
    /// Transparency only matters when SingleChannel is off: 4 with it, 3 without, even though the
    /// multi-channel pixel formats always have four components.
    /// </summary>
    public int MaxChannels => SingleChannel ? 1 : Transparency ? 4 : 3;
    [MemberNameControl("Is16Bit", PropertyChangedType.Nothing)] public bool Is16Bit { get; set; }
    [MemberNameControl("SingleChannel", PropertyChangedType.Nothing)] public bool SingleChannel { get; set; }
    [SortableList("CompressionLevel", PropertyChangedType.Nothing, true)] public Compression CompressionLevel { get; set; }
    [MemberNameControl("Transparency", PropertyChangedType.Nothing)] public bool Transparency { get; set; }
    public bool WritesMesh => false;
    public string Extension => ".png";

    public override string ToString() => "PNG";
}
