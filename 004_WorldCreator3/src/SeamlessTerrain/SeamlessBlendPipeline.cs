/*
 * Runs a compute pass over the generator's base map, then a seamless blend pass on the same map.
 * RunSeamlessPass first calls UpdateResourceSet. On the first call this creates the layout,
 * shader, constant buffer and clamp sampler, and on every call it rebuilds the resource set from
 * the current scene and generator objects. The pass then writes the map size and weightmap layer
 * count, dispatches the shader, copies the seamless settings into the templated blend pipeline,
 * renders it, regenerates mipmaps and waits for the GPU. If the material texture array, weightmap
 * or texture data buffer is null, nothing is recorded.
 */
using SeamlessProcessing;
using Dispatch;
using Strings2;
using System.Numerics;
using WorldCreator3;
using WorldCreator3.Render;
using WorldCreator3.Util;
using Veldrid;

namespace SeamlessTerrain
{
    using WorldCreator = WorldCreator3.WorldCreator;

    class SeamlessBlendPipeline : ManagedComputePipeline
    {
        /// <summary>
        /// Uploaded through paramsBuffer and bound as HML_DATA, the first element of the layout.
        /// </summary>
        private struct ShaderParams
        {
            public uint Width;
            public uint Height;
            public uint ArrayLayers;
        }

        private ResourceSet resourceSet;
        private ManagedShader shader;

        /// <summary>
        /// Checked in UpdateResourceSet so that CreateResources runs lazily on the first pass
        /// rather than in the constructor.
        /// </summary>
        private bool initialized = false;
        private Sampler clampSampler;
        private ManagedConstantBuffer<ShaderParams> paramsBuffer = null;
        private TemplatedSeamlessBlendPipeline seamlessBlend;

        public void CreateResources()
        {
            GraphicsDevice graphics = WorldCreator.Renderer.Graphics;

            // The element order here is the binding order, so the BindableResource array in
            // UpdateResourceSet must list resources in the same order and of matching kinds.
            Description = new ComputePipelineDescription()
            {
                ThreadGroupSizeX = 32,
                ThreadGroupSizeY = 32,
                ThreadGroupSizeZ = 1,
                ResourceLayouts = new ResourceLayout[]
                {
                    graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription[]
                    {
                        new ResourceLayoutElementDescription("HML_DATA", ResourceKind.UniformBuffer, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("BaseMap_DATA", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("MaterialTextures_DATA", ResourceKind.TextureReadOnly, ShaderStages.Compute, 64),
                        new ResourceLayoutElementDescription("Map_DATA", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("TextureData", ResourceKind.StructuredBufferReadOnly, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("MtlSampler_DATA", ResourceKind.Sampler, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("u_MtlSampler_DATA", ResourceKind.Sampler, ShaderStages.Compute)
                    }))
                }
            };

            var shaderBasePath = WorldCreator.DataPath + "\\Shaders\\";
            shader = ResourceHelper.LoadCompilableComputeShader(shaderBasePath + "ProceduralReflectivity.comp", new[] { this });

            initialized = true;
            paramsBuffer = new ManagedConstantBuffer<ShaderParams>();
            paramsBuffer.Update();

            // A point sampler with clamp addressing on all three axes, bound as u_MtlSampler_DATA
            // after the device's linear sampler.
            var samplerDescription = SamplerDescription.Point;
            samplerDescription.AddressModeU = samplerDescription.AddressModeV = samplerDescription.AddressModeW = SamplerAddressMode.Clamp;
            clampSampler = graphics.ResourceFactory.CreateSampler(samplerDescription);
        }

        private bool UpdateResourceSet(CommandList commandList)
        {
            if (!initialized)
            {
                CreateResources();
            }
            // Returning false leaves the command list untouched, so RunSeamlessPass records no
            // dispatch, blend or mipmaps.
            if (WorldCreator.SceneView.MaterialTextureArray == null || WorldCreator.Generator.Weightmap == null || WorldCreator.SceneView.TextureDataBuffer == null)
            {
                return false;
            }
            // Flushes and waits first so the previous resource set is not disposed while earlier
            // commands still refer to it.
            WorldCreator.Renderer.FlushCommandsAndWait(commandList, true, false);
            resourceSet?.Dispose();
            // Rebuilt on every pass because the bound textures and buffers are fetched from
            // WorldCreator each time and may have been replaced.
            resourceSet = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(Description.ResourceLayouts[0], new BindableResource[]
            {
                paramsBuffer.DeviceBuffer,
                WorldCreator.Generator.BaseMap,
                WorldCreator.SceneView.MaterialTextureArray,
                WorldCreator.Generator.Weightmap,
                WorldCreator.SceneView.TextureDataBuffer,
                WorldCreator.Renderer.Graphics.LinearSampler,
                clampSampler
            }));
            return true;
        }

        public void RunSeamlessPass(CommandList c, Texture a)
        {
            if (!UpdateResourceSet(c))
            {
                return;
            }
            var map = WorldCreator.Generator.BaseMap;
            // Captured before recording so the end of the method knows whether it must end and
            // submit the list itself.
            var wasBegun = c.CommandBufferBegun;
            paramsBuffer.Data.Width = map.Width;
            paramsBuffer.Data.Height = map.Height;
            paramsBuffer.Data.ArrayLayers = WorldCreator.Generator.Weightmap.Target.ArrayLayers;
            // Must precede the dispatch so the shader reads this map's dimensions.
            paramsBuffer.Update(c);
            c.SetPipeline(Pipeline);
            c.SetComputeResourceSet(0u, resourceSet);
            // Group counts divide the map size by 32 to match the 32x32 thread groups. For
            // example, a width of 1000 gives 31.25, which CeilUInt turns into a whole group count.
            c.Dispatch(FloatExtensions.CeilUInt((float)map.Width / 32f), FloatExtensions.CeilUInt((float)map.Height / 32f), 1);
            // Read from the terrain properties on every pass, so setting changes apply at the next
            // call.
            seamlessBlend.OperationX = WorldCreator.Properties.TerrainBase.SeamlessOperationX;
            seamlessBlend.OperationZ = WorldCreator.Properties.TerrainBase.SeamlessOperationZ;
            seamlessBlend.BlendX = WorldCreator.Properties.TerrainBase.SeamlessXBlendSize;
            seamlessBlend.BlendZ = WorldCreator.Properties.TerrainBase.SeamlessZBlendSize;
            seamlessBlend.TileX = WorldCreator.Properties.TerrainBase.SeamlessX;
            seamlessBlend.TileZ = WorldCreator.Properties.TerrainBase.SeamlessZ;
            // Recorded after the compute dispatch, so the blend works on the map that pass has
            // written.
            seamlessBlend.Render(c, map, a);
            // Generated after both passes so every mip level reflects the blended map.
            c.GenerateMipmaps(map);
            if (!wasBegun)
            {
                c.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(c);
            }
            // Waits here so the work recorded in this pass has finished by the time the method
            // returns.
            WorldCreator.Renderer.FlushCommandsAndWait(c, true, false);
        }

        /// <summary>
        /// base.Dispose runs first, then the shader, sampler and resource set created by this class
        /// are released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            shader?.Dispose();
            clampSampler?.Dispose();
            resourceSet?.Dispose();
        }

        public SeamlessBlendPipeline()
        {
            // Defers resource creation to the first pass, where UpdateResourceSet calls
            // CreateResources; the blend pipeline is built once here and reused on each pass.
            initialized = false;
            seamlessBlend = new TemplatedSeamlessBlendPipeline(StringLookup.Decode2(482646539 ^ 482648949));
        }
    }
}
