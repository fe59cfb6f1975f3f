/*
 * Holds the OpenEXR export settings and derives the GPU pixel format and channel cap from them.
 * SingleChannel takes priority: it forces R8_UNorm and one channel; otherwise the format is
 * B8G8R8A8 and IncludeAlphaChannel picks four or three channels. Normalize has no attribute of its
 * own. The nested ExrBitDepthUi builds the BitDepth control with a Normalize control beneath it,
 * toggles Normalize and requests an export preview refresh whenever the bit depth changes.
 */
using System;
using Veldrid;
using SettingsControls;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoExr : ITextureExportInfo
{
    public ExportFormat FileFormat => ExportFormat.Exr;
    public MeshExportFormat MeshFileFormat => MeshExportFormat.Obj;
    public PixelFormat PixelFormat => SingleChannel ? PixelFormat.R8_UNorm : PixelFormat.B8_G8_R8_A8_UNorm;
    [CustomControl("Export_Raw_BitDepth", typeof(ExrBitDepthUi), nameof(BitDepth), false)] public ExrBitDepth BitDepth { get; set; }
    [MemberNameControl("IncludeAlphaChannel", PropertyChangedType.Nothing)] public bool IncludeAlphaChannel { get; set; }
    [MemberNameControl("SingleChannel", PropertyChangedType.Nothing)] public bool SingleChannel { get; set; }
    public bool Normalize { get; set; }
    /// <summary>
    /// Example: SingleChannel false and IncludeAlphaChannel true gives 4; SingleChannel true gives
    /// 1 whatever the alpha setting.
    /// </summary>
    public int MaxChannels => SingleChannel ? 1 : IncludeAlphaChannel ? 4 : 3;
    public bool WritesMesh => false;
    public string Extension => ".exr";

    public override string ToString() => "EXR";

    private static class ExrBitDepthUi
    {
        /// <summary>
        /// Named to match the BitDepth member that CustomControl references. It reads the
        /// ExportInfoExr bound to the container, then stacks the bit-depth control and the
        /// Normalize control vertically, both reading and writing that same object.
        /// </summary>
        public static void BitDepth(UI.Control container)
        {
            IUIDataInfo objInfo = container.GetFirstDataFunction(true);
            ExportInfoExr exr = objInfo.GetObject() as ExportInfoExr;
            UI.Control bitDepthContainer = container.AddGet(new UI.Control { LayoutDirection = LayoutDirection.Vertical, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink });
            UI.Control bitDepthVisible = bitDepthContainer.AddGet(new UI.Control { Name = "BitDepthVisible", TemplateControl = "LabelProperty" });
            bitDepthVisible.DataObjectFunc = new UIPropertyInfo(() => exr, () => exr, exr.GetType().GetProperty(nameof(BitDepth)), exr.GetType().GetProperty(nameof(BitDepth)), PropertyChangedType.ExportPreviewChanged);
            bitDepthVisible.OverrideProperties.Add("IgnoreName");
            UI.Control normalizeDebth = bitDepthContainer.AddGet(new MemberNameControl(Strings.Export_Raw_Normalize, PropertyChangedType.ExportPreviewChanged).Create(new UIPropertyInfo(() => exr, () => exr, exr.GetType().GetProperty(nameof(Normalize)), exr.GetType().GetProperty(nameof(Normalize)), PropertyChangedType.ExportPreviewChanged)));
            // Created disabled; in this code only the bit-depth callback below turns it on.
            normalizeDebth.Enabled = false;
            normalizeDebth.OverrideProperties.Add("Indent");
            normalizeDebth.Padding = new Margin(-1, 2, 2, 2);
            void OnBitDepthChanged(object o)
            {
                // Enabled for every bit depth except the enum's zero value, and the preview is
                // marked changed either way.
                normalizeDebth.Enabled = (ExrBitDepth)o != 0;
                WorldCreator.Change(PropertyChangedType.ExportPreviewChanged);
            }
            bitDepthVisible.SetCustomProperty("PropChanged", (Action<object>)OnBitDepthChanged);
        }
    }
}
