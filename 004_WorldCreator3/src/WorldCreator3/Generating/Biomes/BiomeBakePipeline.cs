/*
 * Records a compute pass that writes biome weights into a caller-supplied read-write texture. The
 * pass reads per-biome data from a structured buffer, and the texture size and biome count from a
 * small uniform buffer. BakeBiomeWeights sets up the constant buffer, layout and pipeline lazily
 * on its first call. Each call refills the uniforms, adds a barrier and dispatches on the caller's
 * command list. The work is only recorded here; submitting it is left to the caller.
 */
using System;
using System.Numerics;
using Veldrid;
using Vulkan;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Util;

namespace WorldCreator3.Generating.Biomes
{
    public class BiomeBakePipeline
    {
        /// <summary>
        /// Compute pipeline with 32×32×1 thread groups and one resource layout; its group sizes
        /// also set the dispatch counts.
        /// </summary>
        private ManagedComputePipeline bakePipeline;
        private ManagedConstantBuffer<BakeParameters> managedSettingsBuffer;
        private ManagedShader bakeShader;
        private ManagedShader normalizeShader;
        private ResourceSet bakeResourceSet;
        private ResourceSet normalizeResourceSet;
        private Texture biomeDistanceFields;
        private ManagedDataBuffer<Generator.BiomeData> biomeData;

        private bool isInitialized = false;

        /// <summary>
        /// Contents of the "settings" uniform buffer that the shader reads.
        /// </summary>
        private struct BakeParameters
        {
            public StoreVector2<uint> OutTextureSize;
            public uint BiomeCount;
        }

        [System.ComponentModel.Localizable(false)]
        private void Initialize()
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;

            string path = WorldCreator.DataPath + @"Generator/Biomes/Maps/";

            managedSettingsBuffer = new ManagedConstantBuffer<BakeParameters>();
            managedSettingsBuffer.Update();

            // The bindings run texture, structured buffer, uniform buffer, and the resource set in
            // BakeBiomeWeights passes its resources in that same order.
            ResourceLayout layout = gd.ResourceFactory.CreateResourceLayout(
                new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("texture0", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("weights", ResourceKind.StructuredBufferReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("settings", ResourceKind.UniformBuffer, ShaderStages.Compute)));

            bakePipeline = new ManagedComputePipeline();
            bakePipeline.Description.ThreadGroupSizeX = 32;
            bakePipeline.Description.ThreadGroupSizeY = 32;
            bakePipeline.Description.ThreadGroupSizeZ = 1;
            bakePipeline.Description.ResourceLayouts = new[] { layout };

            bakeShader = ResourceHelper.LoadCompilableComputeShader(path + "bake.comp", bakePipeline);

            // Rebuild runs after the shader has been loaded against this pipeline.
            bakePipeline.Rebuild();

            SamplerDescription samplerDesc = SamplerDescription.Linear;
            samplerDesc.AddressModeU = samplerDesc.AddressModeV = SamplerAddressMode.Wrap;

            isInitialized = true;
        }

        public void BakeBiomeWeights(CommandList cl, Texture biomeDistanceFields, ManagedDataBuffer<Generator.BiomeData> biomeData)
        {
            if (!isInitialized)
                Initialize();

            Settings.Biome rootBiome = WorldCreator.Properties.BiomeSettings.RootBiome;
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;

            StoreVector2<uint> texDimension = new StoreVector2<uint>(biomeDistanceFields.Width, biomeDistanceFields.Height);

            // A new resource set is built whenever the texture or buffer passed in differs from
            // the fields of the same names.
            bool createResourceSet = this.biomeDistanceFields != biomeDistanceFields || this.biomeData != biomeData;

            if (createResourceSet)
            {
                // Waits for pending GPU work before the old set is disposed, so no submitted
                // command still refers to it.
                WorldCreator.Renderer.FlushCommandsAndWait();

                bakeResourceSet?.Dispose();

                bakeResourceSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    bakePipeline.Description.ResourceLayouts[0],
                    biomeDistanceFields,
                    biomeData.DeviceBuffer,
                    managedSettingsBuffer.DeviceBuffer));
            }

            managedSettingsBuffer.Data.OutTextureSize = texDimension;
            // One more than the active biome count, e.g. 3 active biomes give BiomeCount 4.
            managedSettingsBuffer.Data.BiomeCount = (uint)rootBiome.GetActiveBiomeCount() + 1;
            managedSettingsBuffer.Update(cl);

            // Makes earlier compute-shader writes visible to this dispatch's reads and writes.
            cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderWrite | VkAccessFlags.ShaderRead,
                VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);

            cl.SetPipeline(bakePipeline);
            cl.SetComputeResourceSet(0, bakeResourceSet);
            // Rounds up so the whole texture is covered, e.g. 1000×600 gives 32×19 groups of
            // 32×32.
            cl.Dispatch((uint)MathF.Ceiling((float)texDimension.X / bakePipeline.Description.ThreadGroupSizeX),
                (uint)MathF.Ceiling((float)texDimension.Y / bakePipeline.Description.ThreadGroupSizeY), 1);
        }
    }
}
