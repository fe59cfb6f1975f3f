/*
 * Holds the settings for raw binary image export: bit depth, byte order, channel selection,
 * interleaving and a Normalize flag. The GPU pixel format is fixed at B8G8R8A8 whatever these
 * settings say, and MaxChannels is just the numeric value of Channels. Normalize has no attribute.
 * The nested RawBitDepthUi draws it under the BitDepth control, enables it only while Float32 is
 * chosen and requests an export preview refresh on each bit-depth change.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using Veldrid.ImageSharp;
using Veldrid;
using SettingsControls;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using SortableList;

namespace WorldCreator3.Generating.Export;

public class ExportInfoRaw : ITextureExportInfo
{
    public ExportFormat FileFormat => ExportFormat.Raw;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;
    public PixelFormat PixelFormat => PixelFormat.B8_G8_R8_A8_UNorm;
    [CustomControl("Export_Raw_BitDepth", typeof(RawBitDepthUi), nameof(BitDepth), false)] public RawBitDepth BitDepth { get; set; }
    [SortableList("ByteOrder", PropertyChangedType.Nothing, true)] public RawByteOrder ByteOrder { get; set; }
    [SortableList("Channels", PropertyChangedType.Nothing, true)] public ExportChannels Channels { get; set; }
    [MemberNameControl("Interleaved", PropertyChangedType.Nothing)] public bool Interleaved { get; set; }
    public bool Normalize { get; set; }
    /// <summary>
    /// The cast means the underlying values of ExportChannels are taken directly as the channel
    /// count.
    /// </summary>
    public int MaxChannels => (int)Channels;
    public bool WritesMesh => false;
    public string Extension => ".raw";

    public override string ToString() => "Raw";

    private static class RawBitDepthUi
    {
        /// <summary>
        /// Reads the ExportInfoRaw bound to the container, then stacks the bit-depth control and a
        /// Normalize control vertically. Both are bound to that object and flagged with
        /// ExportPreviewChanged.
        /// </summary>
        public static void BitDepth(UI.Control container)
        {
            IUIDataInfo objInfo = container.GetFirstDataFunction(true);
            ExportInfoRaw raw = objInfo.GetObject() as ExportInfoRaw;
            UI.Control bitDepthContainer = container.AddGet(new UI.Control { LayoutDirection = LayoutDirection.Vertical, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink });
            UI.Control bitDepthVisible = bitDepthContainer.AddGet(new UI.Control { Name = "BitDepthVisible", TemplateControl = "LabelProperty" });
            bitDepthVisible.DataObjectFunc = new UIPropertyInfo(() => raw, () => raw, raw.GetType().GetProperty(nameof(BitDepth)), raw.GetType().GetProperty(nameof(BitDepth)), PropertyChangedType.ExportPreviewChanged);
            bitDepthVisible.OverrideProperties.Add("IgnoreName");
            UI.Control normalizeDebth = bitDepthContainer.AddGet(new MemberNameControl(Strings.Export_Raw_Normalize, PropertyChangedType.ExportPreviewChanged).Create(new UIPropertyInfo(() => raw, () => raw, raw.GetType().GetProperty(nameof(Normalize)), raw.GetType().GetProperty(nameof(Normalize)), PropertyChangedType.ExportPreviewChanged)));
            // Starts disabled until the bit-depth callback receives a value.
            normalizeDebth.Enabled = false;
            normalizeDebth.OverrideProperties.Add("Indent");
            normalizeDebth.Padding = new Margin(-1, 2, 2, 2);
            void OnBitDepthChanged(object o)
            {
                // Example: switching to Float32 enables Normalize and any other depth disables it;
                // the preview is marked changed either way.
                normalizeDebth.Enabled = (RawBitDepth)o == RawBitDepth.Float32;
                WorldCreator.Change(PropertyChangedType.ExportPreviewChanged);
            }
            // Registered on the bit-depth control as its PropChanged callback, which receives the
            // value as an object.
            bitDepthVisible.SetCustomProperty("PropChanged", (Action<object>)OnBitDepthChanged);
        }
    }
}
