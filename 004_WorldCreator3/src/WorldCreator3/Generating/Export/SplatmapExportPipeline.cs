/*
 * Turns the generator's weightmap texture array into 8-bit single-channel export layers, one per
 * array layer, with the weightmap bound as a read-only compute texture. UpdateConstants writes the
 * layer count and a channel mode from Type into the shader constants, and ExportItemCount groups
 * the layers into files by the format's channel capacity.
 */
using System;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Newtonsoft.Json;
using Dispatch;
using Settings.Indexing;
using SortableList;
using Veldrid;

namespace WorldCreator3.Generating.Export
{
    [Name("Splat Map")]
    class SplatmapExportPipeline : ExportConvertPipeline<SplatmapExportPipeline.SplatmapConstants>
    {
        [SortableList("Type", PropertyChangedType.ExportPreviewChanged, true)]
        [Index(1)]
        public SplatmapType Type { get; set; }

        public SplatmapExportPipeline() : base("Splatmap", true, new ResourceLayoutElementDescription("Weightmap", ResourceKind.TextureReadOnly, ShaderStages.Compute))
        {
        }

        /// <summary>
        /// Read from the live weightmap on each access, so it is kept out of serialized settings.
        /// </summary>
        [JsonIgnore]
        public uint Layers => WorldCreator.Generator.Weightmap.Target.ArrayLayers;

        public override int ExportItemCount
        {
            get
            {
                // The cast throws if Format does not implement ITextureExportInfo; with WritesMesh
                // false here, the channel count comes from Format.
                int maxChannels = WritesMesh ? 1 : ((ITextureExportInfo)(object)Format).MaxChannels;
                uint layers = WorldCreator.Generator.Weightmap.Target.ArrayLayers;
                // Rounds up so leftover layers get a file, e.g. 6 layers with 4 channels gives
                // ceil(1.5) = 2.
                return FloatExtensions.CeilInt((float)layers / maxChannels);
            }
        }

        /// <summary>
        /// One 8-bit layer per weight map layer; the encoders put MaxChannels of them into each file.
        /// </summary>
        public override void GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet additionalResourceSet)
        {
            TextureView weightmap = WorldCreator.Generator.Weightmap;
            width = weightmap.Target.Width;
            height = weightmap.Target.Height;
            outputFormat = PixelFormat.R8_UNorm;
            layers = weightmap.Target.ArrayLayers;
            additionalResourceSet = CreateAdditionalSet(weightmap);
        }

        public override bool UsesMapData()
        {
            return false;
        }

        protected override void UpdateConstants(bool exportSingle)
        {
            constantBuffer.Data.Pipeline.LayerCount = WorldCreator.Generator.Weightmap.Target.ArrayLayers;
            // ChannelMode is 1 only when Type is the enum's default value; any other Type gives 0.
            constantBuffer.Data.Pipeline.ChannelMode = (uint)(Type == default(SplatmapType) ? 1 : 0);
        }

        public override bool RequestExport()
        {
            return true;
        }
        public override bool WritesMesh => false;

        internal struct SplatmapConstants
        {
            public uint LayerCount;
            public uint ChannelMode;
        }

        public override string ToString() => "Splat Map";
    }
}
