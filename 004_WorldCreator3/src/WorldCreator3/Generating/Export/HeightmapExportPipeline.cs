/*
 * Exports the generator's final height map through a compute pass as one single-layer 32-bit float
 * texture, and shows engine import values in the export panel. GetExportInfo takes the output size
 * from FinalHeightMap and binds that texture as an extra read-only resource. UpdateConstants turns
 * the user's world-unit height limits into scaled map units and picks a float mode from the chosen
 * file format. The info panel re-reads the same pipeline properties before each render, so its
 * text follows edits as they happen.
 */
using System.Globalization;
using System.Text;
using SortableList;
using ToggleBinding;
using Tuning;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using Veldrid;

namespace WorldCreator3.Generating.Export
{
    [Name("Height Map")]
    class HeightmapExportPipeline : ExportConvertPipeline<HeightmapExportPipeline.PipelineConstants>
    {
        /// <summary>
        /// Both shorthands re-read WorldCreator.Properties on every access, so they always reflect
        /// the current settings objects.
        /// </summary>
        private static TerrainBase TerrainBase => WorldCreator.Properties.TerrainBase;
        private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;

        /// <summary>
        /// When on, UpdateConstants sets NormalizeFlag to 1, and the info panel takes its range
        /// from the generator's terrain height range instead of MinHeight and MaxHeight.
        /// </summary>
        [CustomControl("AutoNormalization", typeof(ToggleStateBinder), "Normalize", false, PropertyChangedType = PropertyChangedType.ExportPreviewChanged)]
        public bool AutoNormalization { get; set; }

        /// <summary>
        /// MinHeight and MaxHeight are in world units and are divided by the height scale in
        /// UpdateConstants. With both left at 0, the panel shows a range of 0.
        /// </summary>
        [RangeSliderControl(-500, 500, false, "MinHeight", PropertyChangedType.ExportPreviewChanged)]
        public float MinHeight { get; set; } = 0;

        [RangeSliderControl(-500, 500, false, "MaxHeight", PropertyChangedType.ExportPreviewChanged)]
        public float MaxHeight { get; set; }

        /// <summary>
        /// This only chooses which lines the info panel prints, so a change here does not refresh
        /// the export preview.
        /// </summary>
        [SortableListAttribute("GameEngine", PropertyChangedType.Nothing, true)]
        public GameEngineType GameEngine { get; set; } = GameEngineType.Unity;

        /// <summary>
        /// The attribute makes this entry host the text panel built by
        /// HeightmapInfoPanel.AttachInfoPanel.
        /// </summary>
        [CustomControl("GameEngineScaling", typeof(HeightmapInfoPanel), nameof(HeightmapInfoPanel.AttachInfoPanel), false)]
        public float GameEngineScaling { get; set; }

        public enum GameEngineType
        {
            Unity,
            Unreal
        }

        /// <summary>
        /// The layout element lets the compute stage read the height map. GetExportInfo supplies
        /// the matching resource through CreateAdditionalSet.
        /// </summary>
        public HeightmapExportPipeline() : base("Heightmap", false, new ResourceLayoutElementDescription("Heightmap", ResourceKind.TextureReadOnly, ShaderStages.Compute))
        {
        }

        public override int ExportItemCount => 1;

        /// <summary>
        /// Heights stay floats; the encoders bring them to the file's bit depth.
        /// </summary>
        public override void GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet additionalResourceSet)
        {
            Texture heightMap = WorldCreator.Generator.FinalHeightMap;
            width = heightMap.Width;
            height = heightMap.Height;
            outputFormat = PixelFormat.R32_Float;
            layers = 1;
            // The set is built from the same texture whose size was just reported, so the input
            // and the output dimensions match.
            additionalResourceSet = CreateAdditionalSet(heightMap);
        }


        public override bool UsesMapData()
        {
            return BiomeSettings.IsElevationMapUsed();
        }

        /// <summary>
        /// UpdateConstants fills this struct. The two heights are in scaled map units, not world
        /// units.
        /// </summary>
        internal struct PipelineConstants
        {
            public int FloatMode;
            public int NormalizeFlag;
            public float MinHeightScaled;
            public float MaxHeightScaled;
        }

        protected override void UpdateConstants(bool exportSingle)
        {
            // Example: a MinHeight of -100 with a height scale of 200 gives -0.5.
            constantBuffer.Data.Pipeline.MinHeightScaled = MinHeight / TerrainBase.GetHeightScale();
            constantBuffer.Data.Pipeline.MaxHeightScaled = MaxHeight / TerrainBase.GetHeightScale();

            // FloatMode is 0 only when the format stores 32-bit floats and its own Normalize is
            // off. For example, Raw Float32 without Normalize gives 0, while a 16-bit Raw file
            // gives 1. Any unrecognised format also gives 1.
            if(Format is ExportInfoRaw format)
            {
                constantBuffer.Data.Pipeline.FloatMode = (format.BitDepth == RawBitDepth.Float32 && !format.Normalize) ? 0 : 1;
            }
            else if (Format is ExportInfoTiff format1)
            {
                constantBuffer.Data.Pipeline.FloatMode = (format1.Format == TiffExportFormat.Float32 && !format1.Normalize) ? 0 : 1;
            }
            else if (Format is ExportInfoExr format2)
            {
                // For EXR, any bit depth other than the enum's default value counts as float
                // output.
                constantBuffer.Data.Pipeline.FloatMode = (format2.BitDepth != default && !format2.Normalize) ? 0 : 1;
            }
            else
            {
                constantBuffer.Data.Pipeline.FloatMode = 1;
            }

            // This flag is set separately from the format's own Normalize option.
            constantBuffer.Data.Pipeline.NormalizeFlag = AutoNormalization ? 1 : 0;
        }

        public override bool RequestExport()
        {
            return BiomeSettings.RequestElevationExport();
        }

        public override bool WritesMesh => false;

        private static class HeightmapInfoPanel
        {
            public static void AttachInfoPanel(Control control)
            {
                // The panel finds its pipeline through the control's first data function. If that
                // object is not a HeightmapExportPipeline, nothing is attached.
                HeightmapExportPipeline pipeline = control.GetFirstDataFunction(true)?.GetObject() as HeightmapExportPipeline;
                if(pipeline == null)
                {
                    return;
                }

                // The closure captures this builder and reuses it on every render, and it is
                // cleared each time.
                StringBuilder builder = new StringBuilder();
                Control values = control.AddGet(new Control
                {
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Content,
                    StyleName = "ExportControlText"
                });

                values.OnBeforeRenderControl += (UIRenderInfo info, Control control) =>
                {
                    builder.Clear();

                    float minHeight = 0;
                    float maxHeight = 0;
                    float offset = 0;

                    float range = 0;
                    if (pipeline.AutoNormalization)
                    {
                        // The generator's range is in scaled units. Multiplying by the height
                        // scale turns it back into world units, the inverse of UpdateConstants.
                        minHeight = WorldCreator.Generator.TerrainHeightRange.Min * TerrainBase.GetHeightScale();
                        maxHeight = WorldCreator.Generator.TerrainHeightRange.Max * TerrainBase.GetHeightScale();
                        range = maxHeight - minHeight;
                        // Example: a minimum of -20 and a maximum of 80 give a range of 100 and an
                        // offset (midpoint) of 30.
                        offset = (maxHeight + minHeight) * 0.5f;
                    }
                    else
                    {
                        minHeight = pipeline.MinHeight;
                        maxHeight = pipeline.MaxHeight;
                        range = maxHeight - minHeight;
                        offset = (maxHeight + minHeight) * 0.5f;
                    }

                    float terrainWidth = TerrainBase.TerrainWidth;
                    float terrainHeight = TerrainBase.TerrainHeight;
                    float height = maxHeight - minHeight;

                    if(pipeline.GameEngine == GameEngineType.Unity)
                    {
                        // Unity takes the height span as its y size, with the terrain's width and
                        // height as x and z.
                        builder.AppendLine("World size x: " + terrainWidth.ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("World size y: " + height.ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("World size z: " + terrainHeight.ToString("F2", CultureInfo.InvariantCulture));
                    }
                    else if (pipeline.GameEngine == GameEngineType.Unreal)
                    {
                        // For Unreal, the x and y scales are fixed at 100. With a range of 100 and
                        // an offset of 30, z scale prints as 19.53 and location z prints as
                        // 3000.00.
                        builder.AppendLine("Landscape scale x: " + 100.ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("Landscape scale y: " + 100.ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("Landscape scale z: " + ((range * 100f / 512f)).ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("");
                        builder.AppendLine("Landscape location x: " + 0.ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("Landscape location y: " + 0.ToString("F2", CultureInfo.InvariantCulture));
                        builder.AppendLine("Landscape location z: " + (offset * 100f).ToString("F2", CultureInfo.InvariantCulture));
                    }

                    control.Text = builder.ToString();
                };
            }
        }

        /// <summary>
        /// Returns the same text as the Name attribute on the class.
        /// </summary>
        public override string ToString()
        {
            return "Height Map";
        }
    }
}
