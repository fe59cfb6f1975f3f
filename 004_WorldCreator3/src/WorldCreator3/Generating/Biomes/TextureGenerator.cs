/*
 * Builds a compute shader from caller-supplied GLSL snippets (body code and helper functions) plus
 * a settings struct T, then fills a 2D or 3D texture by dispatching that shader. The pipeline is
 * built lazily on the first Generate call. The texture, its view and the resource set are
 * recreated only when the requested dimensions change. That resource set binds the texture, the
 * size constants and the settings buffer. Each Generate call uploads Settings, dispatches enough
 * thread groups to cover every texel and then regenerates mipmaps, and TextureView exposes the
 * result.
 */
using System;
using System.ComponentModel;
using Dispatch;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Biomes;
using WorldCreator3.Render;
using WorldCreator3.Util;

namespace WorldCreator3.Generating.Biomes
{
    [Localizable(false)]
    public class TextureGenerator<T> where T:struct
    {
        private ManagedComputePipeline pipeline;
        private ResourceSet texture_rs;
        /// <summary>
        /// X, Y and Z hold the texture width, height and depth; they are written and uploaded only
        /// when the texture is recreated.
        /// </summary>
        private ManagedConstantBuffer<StoreVector4<uint>> buf_constants;

        /// <summary>
        /// Uploaded on every Generate call and bound as device_settings, the third element of the
        /// resource layout.
        /// </summary>
        private ManagedConstantBuffer<T> buf_settings;
        public ManagedConstantBuffer<T> Settings => buf_settings;

        private PixelFormat format;
        private Texture texture;
        private TextureView texture_view;
        public TextureView TextureView => texture_view;

        private string code, code_functions;
        /// <summary>
        /// Stays false until BuildPipeline completes, so the pipeline is compiled once, on first
        /// use.
        /// </summary>
        private bool init;
        private bool texture3d;

        public TextureGenerator(string code, PixelFormat format, string functions = "", bool texture3D = false)
        {
            init = false;
            this.code = code;
            this.code_functions = functions;
            this.texture3d = texture3D;
            this.format = format;
            buf_constants = new ManagedConstantBuffer<StoreVector4<uint>>();
            buf_settings = new ManagedConstantBuffer<T>();
        }

        /// <summary>
        /// Maps the Veldrid pixel format to the GLSL image format qualifier used in the image
        /// declaration, e.g. R32_Float gives "r32f". Any format not listed throws FormatException,
        /// but only when the pipeline is first built inside Generate, not at construction.
        /// </summary>
        private string getFormatString(PixelFormat a)
        {
            switch (a)
            {
                case PixelFormat.R8_UNorm: return "r8";
                case PixelFormat.R16_Float: return "r16f";
                case PixelFormat.R32_Float: return "r32f";
                case PixelFormat.R16_G16_Float: return "rg16f";
                case PixelFormat.R32_G32_Float: return "rg32f";
                case PixelFormat.R8_G8_UNorm: return "rg8";
                case PixelFormat.R8_G8_B8_A8_UNorm: return "rgba8";
                case PixelFormat.R8_G8_B8_A8_UInt: return "rgba8ui";
                case PixelFormat.R8_G8_B8_A8_SInt: return "rgba8i";

                case PixelFormat.R16_G16_B16_A16_Float: return "rgba16f";
                case PixelFormat.R32_G32_B32_A32_Float: return "rgba32f";
                case PixelFormat.R16_G16_B16_A16_UInt: return "rgba16ui";
                case PixelFormat.R16_G16_B16_A16_SInt: return "rgba16i";
                case PixelFormat.R16_G16_B16_A16_SNorm: return "rgba16_snorm";

                case PixelFormat.R32_G32_B32_A32_UInt: return "rgba32ui";
                case PixelFormat.R32_G32_B32_A32_SInt: return "rgba32i";

                case PixelFormat.R8_SNorm: return "r8_snorm";
                case PixelFormat.R8_G8_SNorm: return "rg8_snorm";
                case PixelFormat.R8_SInt: return "r8i";
                case PixelFormat.R8_G8_SInt: return "rg8i";
                case PixelFormat.R8_G8_B8_A8_SNorm: return "rgba8_snorm";

                case PixelFormat.R16_UNorm: return "r16";
                case PixelFormat.R16_SNorm: return "r16_snorm";
                case PixelFormat.R16_SInt: return "r16i";
                case PixelFormat.R16_G16_UNorm: return "rg16";
                case PixelFormat.R16_G16_SNorm: return "rg16_snorm";
                case PixelFormat.R16_G16_SInt: return "rg16i";
                case PixelFormat.R16_G16_B16_A16_UNorm: return "rgba16";

                case PixelFormat.R32_UInt: return "r32ui";
                case PixelFormat.R32_SInt: return "r32i";
                case PixelFormat.R32_G32_UInt: return "rg32ui";
                case PixelFormat.R32_G32_SInt: return "rg32i";

                case PixelFormat.R8_UInt: return "r8ui";
                case PixelFormat.R16_UInt: return "r16ui";
                case PixelFormat.R16_G16_UInt: return "rg16ui";
                case PixelFormat.R8_G8_UInt: return "rg8ui";

                default: throw new FormatException();

            }
        }

        private void BuildPipeline()
        {
            var device = WorldCreator.Renderer.Graphics;
            string base_path = WorldCreator.DataPath + "Render/GeneratorConstructor/";

            pipeline = new ManagedComputePipeline();

            // A 3D group is 8x8x8 = 512 invocations and a 2D group is 32x32x1 = 1024. The same
            // values are injected into the shader as sizex, sizey and sizez, so the shader's local
            // size and the dispatch arithmetic in Generate stay in step.
            if (texture3d)
            {
                pipeline.Description.ThreadGroupSizeX = 8;
                pipeline.Description.ThreadGroupSizeY = 8;
                pipeline.Description.ThreadGroupSizeZ = 8;
            }
            else
            {
                pipeline.Description.ThreadGroupSizeX = 32;
                pipeline.Description.ThreadGroupSizeY = 32;
                pipeline.Description.ThreadGroupSizeZ = 1;
            }

            // Element order defines the bindings: image at 0, size constants at 1, settings at 2.
            // CheckTexture must supply its resources in exactly this order.
            pipeline.Description.ResourceLayouts = new[] {
                device.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("device_image", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("device_constants", ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("device_settings", ResourceKind.UniformBuffer, ShaderStages.Compute)
                    ))
            };

            // The generator fills named slots of the main.cs template under base_path with the
            // strings added below.
            var shader = new ShaderGenerator(pipeline, base_path, "../Structs/Grid/GridStructs");
            string formatString = getFormatString(format);
            string textureType = texture3d ? "image3D" : "image2D";

            //MAIN FILE
            shader.Add("main", new TextWatcherString()
            {
                Text = $"layout(binding = 0, {formatString}) {textureType} device_image;"
            });

            shader.Add("functions", new TextWatcherString() { Text = code_functions });
            shader.Add("code", new TextWatcherString() { Text = code });
            shader.Add("settings", new TextWatcherString() { Text = ConstantBufferHelper.GetShaderCode(typeof(T), 0, 2) });

            shader.Add("sizex", new TextWatcherString() { Text = pipeline.Description.ThreadGroupSizeX.ToString() });
            shader.Add("sizey", new TextWatcherString() { Text = pipeline.Description.ThreadGroupSizeY.ToString() });
            shader.Add("sizez", new TextWatcherString() { Text = pipeline.Description.ThreadGroupSizeZ.ToString() });

            //TEMPLATE CONTENTS
            shader.SetTemplate(ResourceHelper.GetTextWatcher(base_path + "main.cs"), true);
            // The shader source is assembled before the pipeline is rebuilt from it.
            shader.Rebuild();

            pipeline.Rebuild();
            init = true;
        }


        /// <summary>
        /// Recreates resources when there is no texture yet or any dimension differs. For example,
        /// Generate(cl, 256, 256) followed by Generate(cl, 512, 256) recreates them, while a
        /// repeated 256x256 call reuses everything. The view is disposed before the texture it
        /// refers to.
        /// </summary>
        private void CheckTexture(CommandList cl, uint width, uint height, uint depth)
        {
            if (texture == null || texture.Width != width || texture.Height != height || texture.Depth != depth)
            {
                var factory = WorldCreator.Renderer.Graphics.ResourceFactory;
                texture_view?.Dispose();
                texture?.Dispose();
                texture = factory.CreateTexture(new TextureDescription()
                {
                    Width = width,
                    Height = height,
                    Depth = depth,
                    Type = texture3d ? TextureType.Texture3D : TextureType.Texture2D,
                    ArrayLayers = 1,
                    Format = format,
                    MipLevels = RenderUtil.GetMipCount(width, height, depth),
                    SampleCount = TextureSampleCount.Count1,
                    Usage = TextureUsage.Sampled | TextureUsage.Storage | TextureUsage.GenerateMipmaps
                });
                texture_view = factory.CreateTextureView(texture);

                //UPDATE TEXTURE RESOURCE
                texture_rs?.Dispose();
                buf_constants.Data.X = width; buf_constants.Data.Y = height; buf_constants.Data.Z = depth;
                buf_constants.Update(cl);
                texture_rs = factory.CreateResourceSet(new ResourceSetDescription(pipeline.Description.ResourceLayouts[0], texture,
                        buf_constants.DeviceBuffer, buf_settings.DeviceBuffer));
                    // Blocks until the GPU is idle; this stall happens only when the size changes.
                    WorldCreator.Renderer.Graphics.WaitForIdle();
            }
        }

        public void Generate(CommandList cl, uint width, uint height, uint depth = 1)
        {
            if (!init) BuildPipeline();
            // Settings are uploaded on every call, so edits made through Settings between calls
            // reach the shader.
            buf_settings.Update(cl);
            
            CheckTexture(cl, width, height, depth);

            cl.SetPipeline(pipeline);
            cl.SetComputeResourceSet(0, texture_rs);
            // Group counts round up. For example, a 2D width of 100 gives ceil(100 / 32) = 4
            // groups, i.e. 128 columns of invocations, while depth 1 over a group depth of 1 gives
            // 1. The real dimensions are available to the shader through device_constants.
            cl.Dispatch(FloatExtensions.CeilUInt((float)width / pipeline.Description.ThreadGroupSizeX), FloatExtensions.CeilUInt((float)height / pipeline.Description.ThreadGroupSizeY), FloatExtensions.CeilUInt((float)depth / pipeline.Description.ThreadGroupSizeZ));
            // Mip levels are rebuilt from level 0 after every dispatch, so lower levels reflect
            // the newly generated contents.
            cl.GenerateMipmaps(texture);
        }
    }
}
