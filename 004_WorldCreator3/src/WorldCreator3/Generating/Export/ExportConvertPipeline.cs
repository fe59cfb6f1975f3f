/*
 * Turns generator textures into export images by running a compute shader for the chosen output
 * format, then saves the result or hands off to a mesh writer. Initialize builds one compute
 * pipeline per supported pixel format from a shared shader template. Every pipeline uses set 0
 * (output texture, min/max texture, constant buffer) plus an optional set 1 built from the
 * subclass's elements. Export, ExportSingle and UpdatePreview each size a storage texture from
 * GetExportInfo, bind it and run Convert, which fills the constant buffer and dispatches the
 * shader. They then save or copy the result and dispose what they created.
 */
using SettingsControls;
using Dispatch;
using Tuning;
using Settings.Indexing;
using Controls.SettingRows;
using System.ComponentModel;
using Vulkan;
using Vulkan.Initializers;
using Veldrid;
using Veldrid.ImageSharp;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using WorldCreator3.Util.Helpers;
using WorldCreator3.Core.Types;
using System.Collections.Generic;
using Newtonsoft.Json;
using WorldCreator3.Util.Extensions;
using SharpEXR;
using SixLabors.ImageSharp.PixelFormats;
using System.IO;
using System;
using WorldCreator3.Settings.Attributes;
using System.Threading;

namespace WorldCreator3.Generating.Export
{
    [Localizable(false)]
    public abstract class ExportConvertPipeline<T> : IExportPipeline where T : struct
    {
        /// <summary>
        /// Filled once by Initialize and indexed by the format GetExportInfo returns. A format
        /// other than the five listed in Initialize makes the indexer throw KeyNotFoundException.
        /// </summary>
        protected Dictionary<PixelFormat, ManagedComputePipeline> pipelines = new Dictionary<PixelFormat, ManagedComputePipeline>();
        private string shaderName;
        private bool initialized;

        /// <summary>
        /// Chooses whether the shader's output is declared as a texture array or a single 2D
        /// texture.
        /// </summary>
        private bool isOutputArray;
        /// <summary>
        /// An empty params call gives an empty array, not null. In that case Initialize still
        /// builds a second layout, with no elements.
        /// </summary>
        private ResourceLayoutElementDescription[] additionalElements;

        /// <summary>
        /// Shared by every format pipeline. Convert calls UpdateConstants first and then writes
        /// Width, Height, Index and FlipXY, so a subclass writing those four fields there is
        /// overwritten.
        /// </summary>
        protected readonly ManagedConstantBuffer<ConstantBufferData> constantBuffer;
        /// <summary>
        /// Null until Initialize runs with non-null additional elements, which is why
        /// CreateAdditionalSet can return null.
        /// </summary>
        protected ResourceLayout additionalLayout;

        /// <summary>
        /// shaderName picks the convert shader "Common" + shaderName + ".hlsl". additionalElements
        /// make up resource set 1, which GetExportInfo hands out. Mesh exporters offer the mesh
        /// formats, the others the texture formats; the first one is the default.
        /// </summary>
        protected ExportConvertPipeline(string shaderName, bool isOutputArray, params ResourceLayoutElementDescription[] additionalElements)
        {
            this.shaderName = shaderName;
            this.isOutputArray = isOutputArray;
            this.additionalElements = additionalElements;
            constantBuffer = new ManagedConstantBuffer<ConstantBufferData>();
            // WritesMesh is abstract and read here, so the subclass getter runs before the
            // subclass constructor body. Its value must not depend on state that constructor sets.
            ExportInfos = WritesMesh
                ? new IExportInfo[] { new ExportInfoObj(), new ExportInfoFbx(), new ExportInfoCollada(), new ExportInfoGltf2(), new ExportInfoStl() }
                : new IExportInfo[] { new ExportInfoPng(), new ExportInfoJpeg { Quality = 75 }, new ExportInfoTarga(), new ExportInfoBmp(), new ExportInfoTiff(), new ExportInfoRaw { Channels = ExportChannels.R }, new ExportInfoExr() };
            // The default is OBJ for mesh exporters and PNG for texture exporters.
            Format = ExportInfos[0];
        }

        /// <summary>
        /// A resource set on the layout of the additional elements, or null before Initialize
        /// has built that layout.
        /// </summary>
        protected ResourceSet CreateAdditionalSet(params BindableResource[] resources)
            => additionalLayout == null ? null : WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(additionalLayout, resources));

        /// <summary>
        /// Export writes this many files, with indices 0 to count minus 1; zero writes none.
        /// </summary>
        public abstract int ExportItemCount { get; }
        public abstract bool UsesMapData();

        /// <summary>
        /// exportSingle is true only when ExportSingle calls Convert.
        /// </summary>
        protected abstract void UpdateConstants(bool exportSingle);

        /// <summary>
        /// The export methods dispose the returned additionalResourceSet after each run, so the
        /// caller owns it.
        /// </summary>
        public abstract void GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet additionalResourceSet);

        /// <summary>
        /// Returning false stops Export and ExportSingle with the EXPORT_REQUEST_NO message and
        /// aborts the progress handler.
        /// </summary>
        public abstract bool RequestExport();

        /// <summary>
        /// True sends Export and ExportSingle to WriteMesh with no GPU conversion; it also picks
        /// which format list the constructor offers.
        /// </summary>
        public abstract bool WritesMesh { get; }

        [JsonIgnore]
        public IExportInfo[] ExportInfos { get; }

        /// <summary>
        /// The format picker lists PixelType, the formats of ExportInfos by name, and writes the
        /// chosen one to ParsedPixelType, which makes it the Format.
        /// </summary>
        [JsonIgnore]
        public IExportInfo[] PixelType => ExportInfos;

        [JsonIgnore]
        public IExportInfo ParsedPixelType
        {
            get => Format;
            set => Format = value;
        }

        public virtual bool IsPreviewLinear() => true;

        [CustomControl("Format", typeof(CustomControls), nameof(CustomControls.Format), true)]
        [UISkipInside]
        public IExportInfo Format { get; set; }

        /// <summary>
        /// FlipX, FlipY and Transpose are packed into the FlipXY bits in Convert and also shift the
        /// crop in GetExportArea.
        /// </summary>
        [MemberNameControl(nameof(FlipX), PropertyChangedType.ExportPreviewChanged)]
        public bool FlipX { get; set; }

        [MemberNameControl(nameof(FlipY), PropertyChangedType.ExportPreviewChanged)]
        public bool FlipY { get; set; }

        [MemberNameControl(nameof(Transpose), PropertyChangedType.ExportPreviewChanged)]
        public bool Transpose { get; set; }

        /// <summary>
        /// GetFileName fills the placeholders. With ToString() "Height" and index 3, the default
        /// becomes "Height_3" followed by Format.Extension.
        /// </summary>
        [TextBoxControl("NamingConvention", false)]
        public string NamingConvention { get; set; } = "%ToString%_%idx%%Format%";

        [CustomControl("Preview", typeof(CustomControls), nameof(CustomControls.CreatePreviewRenderer), true)]
        [IndexAttribute(100)]
        public bool Preview { get; set; }

        /// <summary>
        /// Used as the layer index for ExportSingle and as the layer UpdatePreview copies out. It
        /// is not saved with the preset.
        /// </summary>
        [IndexAttribute(101)]
        [JsonIgnore]
        [RangeSliderControl(0, 10, false, nameof(PreviewLayer), PropertyChangedType.ExportPreviewChanged)]
        public int PreviewLayer { get; set; }

        [CustomControl("ExportArea", typeof(CustomControls), nameof(CustomControls.Area), false)]
        [IndexAttribute(102)]
        public RectF ExportArea
        {
            // Reads and writes the global export area, so every pipeline shares one area.
            get => WorldCreator.Properties.Export.Area;
            set => WorldCreator.Properties.Export.Area = value;
        }

        public void Initialize()
        {
            // Runs the pipeline build at most once; later calls return at once.
            if (initialized) return;

            GraphicsDevice g = WorldCreator.Renderer?.Graphics;
            // Without a renderer it returns before setting initialized, so a later call tries
            // again.
            if (g == null) return;

            string dataPath = WorldCreator.DataPath + ResourceHelper.ShaderPath + "Structs.hlsl";

            ResourceLayout[] resourceLayouts;
            // Set 0, shared by all format pipelines and bound in this order by the export methods.
            // Every entry uses dynamic binding in the compute stage.
            ResourceLayout basicLayout = g.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("MinMaxData", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                new ResourceLayoutElementDescription("WorldTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                new ResourceLayoutElementDescription("constantBuffer", ResourceKind.UniformBuffer, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding)));

            if (additionalElements == null) resourceLayouts = new ResourceLayout[] { basicLayout };
            else
            {
                resourceLayouts = new ResourceLayout[]
                {
                    basicLayout,
                    additionalLayout = g.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(additionalElements))
                };
            }

            // Maps each supported output format to the element type in the OUT_Texture
            // declaration. For example, R8_UNorm without an array gives "RWTexture2D<uint_TYPE>".
            Dictionary<PixelFormat, string> types = new Dictionary<PixelFormat, string>
            {
                { PixelFormat.R8_G8_B8_A8_UNorm, "float"},
                { PixelFormat.R8_UNorm, "uint"},
                { PixelFormat.R32_G32_B32_A32_Float, "float"},
                { PixelFormat.R16_G16_B16_A16_UNorm, "uint"},
                { PixelFormat.R32_Float, "float"}
            };

            foreach ((PixelFormat format, string type) in types)
            {
                ManagedComputePipeline pipeline = new ManagedComputePipeline();
                // A 32 by 32 thread group, matching the divide by 32 that Convert uses for its
                // dispatch counts.
                pipeline.Description.ThreadGroupSizeX = 32;
                pipeline.Description.ThreadGroupSizeY = 32;
                pipeline.Description.ThreadGroupSizeZ = 1;
                pipeline.Description.ResourceLayouts = resourceLayouts;

                ShaderGenerator gen = new ShaderGenerator(pipeline, dataPath, LegacySupport.FullStructPath);

                if (isOutputArray)
                    gen.Add("OUT_Texture", new TextWatcherString(null) { Text = "RWTexture2DArray<" + type + "_TYPE>" });
                else
                    gen.Add("OUT_Texture", new TextWatcherString(null) { Text = "RWTexture2D<" + type + "_TYPE>" });
                gen.SetTemplate(ResourceHelper.GetTextWatcher(dataPath + "Common" + shaderName + ".hlsl"), true);
                // The generator rebuilds the shader source before the pipeline rebuilds from it;
                // the reverse order would build from stale source.
                gen.Rebuild();

                pipeline.Rebuild();
                pipelines.Add(format, pipeline);
            }

            constantBuffer.Update(null);
            // Set only after all five pipelines exist and the constant buffer has been updated
            // once.
            initialized = true;
        }

        protected void Convert(ResourceSet basicResourceSet, ResourceSet additionalResourceSet, PixelFormat format, uint index, uint width, uint height, bool exportSingle = false)
        {
            // Builds the pipelines lazily if no caller has run Initialize.
            if (!initialized)
                Initialize();

            UpdateConstants(exportSingle);

            CommandList cl = WorldCreator.Renderer.MainCommandList;
            // Opens the command list if needed. Export and ExportSingle record its state before
            // this call, so they end only a list this call opened.
            if (!cl.CommandBufferBegun)
                cl.Begin();

            GraphicsDevice g = WorldCreator.Renderer.Graphics;
            

            constantBuffer.Data.Width = (int)width;
            constantBuffer.Data.Height = (int)height;
            constantBuffer.Data.Index = (int)index;
            // Bit 1 is FlipX, bit 2 FlipY and bit 4 Transpose; FlipY with Transpose gives 6.
            constantBuffer.Data.FlipXY = (FlipX ? 1 : 0) | (FlipY ? 2 : 0) | (Transpose ? 4 : 0);
            constantBuffer.Update(cl);

            cl.SetPipeline(pipelines[format]);
            cl.SetComputeResourceSet(0, basicResourceSet);
            cl.SetComputeResourceSet(1, additionalResourceSet);
            // Makes earlier shader and transfer writes visible to this dispatch's reads.
            cl.Barrier(VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT | VkAccessFlags.VK_ACCESS_TRANSFER_WRITE_BIT,
                VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | VkAccessFlags.VK_ACCESS_TRANSFER_READ_BIT,
                VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
            // Group counts round up. A 1000 by 513 output dispatches 32 by 17 groups, which is
            // 1024 by 544 threads.
            cl.Dispatch((uint)Math.Ceiling((float)width / 32), (uint)Math.Ceiling((float)height / 32), 1);
            // Makes the shader's output writes visible to the following reads and transfers, such
            // as saving, mip generation or copying.
            cl.Barrier(VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT,
                VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | VkAccessFlags.VK_ACCESS_TRANSFER_READ_BIT,
                VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
        }

        public string GetFileName(uint idx)
        {
            // Only the width and height are used here; they size the area for the Width and Height
            // placeholders.
            GetExportInfo(out uint width, out uint height, out _, out _, out _);
            Rectangle area = GetExportArea(width, height);
            // Replaces %ToString%, %idx%, %Format%, %Width% and %Height%. The last two come from
            // nameof(area.Width) and nameof(area.Height).
            return NamingConvention.Replace($"%{nameof(ToString)}%", ToString()).Replace($"%{nameof(idx)}%", idx.ToString()).Replace($"%{nameof(Format)}%", Format.Extension).Replace($"%{nameof(area.Width)}%", area.Width.ToString()).Replace($"%{nameof(area.Height)}%", area.Height.ToString());
        }

        public bool Enabled { get; set; }

        protected Rectangle GetExportArea(uint width, uint height)
        {
            RectF area = WorldCreator.Properties.Export.Area;
            RectF clipRect = new RectF(0, 0, 1, 1);
            // Clips the stored normalized area to the 0 to 1 square.
            clipRect.Clip(ref area);

            // Mirrors the normalized area so the crop follows the flipped output.
            area = area.FlipNormalizedRect(FlipX, FlipY, false);

            uint exportWidth = width;
            uint exportHeight = height;

            // Scales to pixels and rounds. The area (0.25, 0, 0.5, 1) on a 1024 by 512 output
            // gives the rectangle (256, 0, 512, 512).
            Rectangle cropArea = new Rectangle(FloatExtensions.RoundInt(area.X * exportWidth), FloatExtensions.RoundInt(area.Y * exportHeight), FloatExtensions.RoundInt(area.Width * exportWidth), FloatExtensions.RoundInt(area.Height * exportHeight));
            return cropArea;
        }

        public void WriteMapTilerLicense(string folder)
        {
            try
            {
                string license = "mapTilerLicense.txt";
                byte[] bytes = ResourceHelper.GetBytesFromResource(ResourceHelper.ResourcePath + license);

                // File.Create overwrites an existing license file in the folder.
                using (FileStream stream = File.Create(folder + Path.DirectorySeparatorChar + license))
                {
                    stream.Write(bytes);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged but not thrown, so the export goes on without the license.
                Logger.Log("Unable to write MapTiler License", ex, LogType.Error);
            }
        }

        /// <summary>
        /// The base writes nothing and reports no error; mesh exporters override it.
        /// </summary>
        public virtual void WriteMesh(string path, CancellationToken cancelToken, ProgressHandler progressHandler, out string error)
        {
            error = "";
        }

        public virtual void Export(string folder, CancellationToken cancelToken, ProgressHandler progressHandler, out string error)
        {
            if (!RequestExport())
            {
                error = Localization.Get("EXPORT_REQUEST_NO");
                progressHandler.Abort();
                return;
            }

            if (UsesMapData())
            {
                // The license goes into the output folder before any export data.
                WriteMapTilerLicense(folder);
            }

            if (WritesMesh)
            {
                // A mesh export writes one file, named with index 0.
                WriteMesh(folder + Path.DirectorySeparatorChar + GetFileName(0), cancelToken, progressHandler, out error);
                return;
            }

            Initialize();
            GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet res);

            int count = ExportItemCount;
            CommandList cl = WorldCreator.Renderer.MainCommandList;

            GraphicsDevice g = WorldCreator.Renderer.Graphics;
            // One mip level and as many layers as GetExportInfo reports, usable as a storage
            // target and for sampling.
            Texture convTexture = g.ResourceFactory.CreateTexture(TextureDescription.Texture2D(width, height, 1, layers, outputFormat, TextureUsage.Storage | TextureUsage.Sampled));

            ResourceSet resourceSet = g.ResourceFactory.CreateResourceSet(
                new ResourceSetDescription(pipelines[outputFormat].Description.ResourceLayouts[0],
                convTexture, WorldCreator.Generator.MinMaxTexture, constantBuffer.DeviceBuffer
                ));

            // Recorded before Convert can open the list, so the end step below closes only a list
            // this method caused to be opened.
            bool commandBufferBegun = cl.CommandBufferBegun;

            error = "";
            for (uint i = 0; i < count; i++)
            {
                // Only wait for uncompleted rendering, it might already be finished, if the task takes a while
                WorldCreator.Renderer.FlushCommandsAndWait(cl, true);

                // Every item reuses the same texture; the index tells the shader which item to
                // write.
                Convert(resourceSet, res, outputFormat, i, width, height, false);
                TextureExporter.SaveInBackground(convTexture, folder + Path.DirectorySeparatorChar + GetFileName(i), i, this, (ITextureExportInfo)Format, cancelToken, progressHandler.GetNextItem(), GetExportArea(width, height), out string exportError);

                // Errors are joined with line breaks, and the loop still tries the remaining items
                // after a failed one.
                if (exportError != null)
                {
                    if (i != 0) error += "\n";
                    error += exportError;
                }
            }

            if (!commandBufferBegun)
                cl.End();

            // Disposes the set 1 handed out by GetExportInfo along with this run's own resources.
            res?.Dispose();
            resourceSet.Dispose();
            convTexture.Dispose();
        }

        public virtual void ExportSingle(string path, CancellationToken cancelToken, ProgressHandler progressHandler, out string error)
        {
            if (!RequestExport())
            {
                error = Localization.Get("EXPORT_REQUEST_NO");
                progressHandler.Abort();
                return;
            }

            if (UsesMapData())
            {
                // The license goes next to the target file.
                WriteMapTilerLicense(Path.GetDirectoryName(path));
            }

            if (WritesMesh)
            {
                WriteMesh(path, cancelToken, progressHandler, out error);
                return;
            }

            Initialize();
            GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet res);

            CommandList cl = WorldCreator.Renderer.MainCommandList;

            GraphicsDevice g = WorldCreator.Renderer.Graphics;
            Texture convTexture = g.ResourceFactory.CreateTexture(TextureDescription.Texture2D(width, height, 1, layers, outputFormat, TextureUsage.Storage | TextureUsage.Sampled));

            ResourceSet resourceSet = g.ResourceFactory.CreateResourceSet(
                new ResourceSetDescription(pipelines[outputFormat].Description.ResourceLayouts[0],
                convTexture, WorldCreator.Generator.MinMaxTexture, constantBuffer.DeviceBuffer
                ));

            bool commandBufferBegun = cl.CommandBufferBegun;



            error = "";
            // Exports only the previewed layer index, and Convert receives exportSingle true.
            uint idx = (uint)PreviewLayer;

            // Only wait for uncompleted rendering, it might already be finished, if the task takes a while
            WorldCreator.Renderer.FlushCommandsAndWait(cl, true);

            Convert(resourceSet, res, outputFormat, idx, width, height, true);
            TextureExporter.SaveInBackground(convTexture, path, idx, this, (ITextureExportInfo)Format, cancelToken, progressHandler.GetNextItem(), GetExportArea(width, height), out string exportError);
            if (exportError != null)
                error = exportError;

            if (!commandBufferBegun)
                cl.End();

            res?.Dispose();
            resourceSet.Dispose();
            convTexture.Dispose();
        }

        public void UpdatePreview(Texture tex)
        {
            Initialize();
            CommandList cl = WorldCreator.Renderer.MainCommandList;
            GraphicsDevice g = WorldCreator.Renderer.Graphics;
            bool commandBufferBegun = cl.CommandBufferBegun;

            if (!commandBufferBegun)
                cl.Begin();

            GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet res);

            // A full mip chain and PreviewLayer plus 1 layers make sure the layer copied below
            // exists. GenerateMipmaps usage allows the mips to be built.
            Texture convTexture = g.ResourceFactory.CreateTexture(new TextureDescription(width, height, 1, TextureHelper.ComputeMipLevels(width, height), (uint)(PreviewLayer + 1), outputFormat, TextureUsage.Storage | TextureUsage.Sampled | TextureUsage.GenerateMipmaps, TextureType.Texture2D));

            ResourceSet resourceSet = g.ResourceFactory.CreateResourceSet(
                new ResourceSetDescription(pipelines[outputFormat].Description.ResourceLayouts[0],
                convTexture, WorldCreator.Generator.MinMaxTexture, constantBuffer.DeviceBuffer
                ));

            // Converts with index 0, whatever layer is being previewed.
            Convert(resourceSet, res, outputFormat, 0, width, height, false);
            // Makes the conversion writes visible before the mips are generated from them.
            cl.Barrier(VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, VkAccessFlags.VK_ACCESS_TRANSFER_WRITE_BIT | VkAccessFlags.VK_ACCESS_TRANSFER_READ_BIT | VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT | VkAccessFlags.VK_ACCESS_SHADER_READ_BIT,
                VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
            // Mips are built so that CopyResampleTexture can sample a size other than the full
            // one.
            cl.GenerateMipmaps(convTexture);
            cl.Barrier(VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT | VkAccessFlags.VK_ACCESS_TRANSFER_WRITE_BIT, VkAccessFlags.VK_ACCESS_TRANSFER_WRITE_BIT | VkAccessFlags.VK_ACCESS_TRANSFER_READ_BIT | VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT | VkAccessFlags.VK_ACCESS_SHADER_READ_BIT,
                VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);

            // Copies and resamples layer PreviewLayer into the caller's texture.
            cl.CopyResampleTexture(convTexture, tex, (uint)PreviewLayer);
            // Only wait for uncompleted rendering, it might already be finished, if the task takes a while
            WorldCreator.Renderer.FlushCommandsAndWait(cl, commandBufferBegun);

            res?.Dispose();
            resourceSet.Dispose();
            convTexture.Dispose();
        }

        public void Dispose()
        {
            // Waits for GPU work before the pipelines and constant buffer are destroyed.
            WorldCreator.Renderer.FlushCommandsAndWait(null, false);
            foreach (KeyValuePair<PixelFormat, ManagedComputePipeline> kvp in pipelines) kvp.Value.Dispose();
            constantBuffer?.Dispose();
        }

        /// <summary>
        /// Field order is the upload layout: four ints followed by the subclass's T.
        /// </summary>
        protected struct ConstantBufferData
        {
            public int Width;
            public int Height;
            public int Index;
            public int FlipXY;
            public T Pipeline;
        }
    }
}
