using System.Collections.Generic;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Texturing;

namespace WorldCreator3.Settings
{
    /// <summary>
    /// Owns one gradient layer's GPU weight texture and heatmap pipeline. The texture is created
    /// lazily and reused until the terrain resolution changes.
    /// </summary>
    public class GradientInfo
    {
        private FilterDistributionPipeline heatmapDistributionPipeline;
        private Veldrid.Texture weightTexture;

        public GradientAsset GradientAsset { get; set; } = new();
        
        public Veldrid.Texture GetWeightTexture()
        {
            var res = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
            
            var graphics = WorldCreator.Renderer.Graphics;

            // Recreate only when the texture is missing or no longer matches the final terrain
            // resolution. Otherwise the existing texture is returned unchanged.
            if (weightTexture == null || weightTexture.Width != res.X || weightTexture.Height != res.Y)
            {
                // Both command lists are flushed and waited on first, so no recorded GPU work
                // still refers to the texture that is about to be disposed.
                WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList); 
                WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Generator.GeneratorData.CommandList); 
                
                weightTexture?.Dispose();
                // Single-channel float weights. Storage lets the compute pass write them, and
                // Sampled lets later shaders read them.
                weightTexture = graphics.ResourceFactory.CreateTexture(new Veldrid.TextureDescription(res.X, res.Y, 1, 1, 1,
                    Veldrid.PixelFormat.R32_Float, Veldrid.TextureUsage.Storage | Veldrid.TextureUsage.Sampled, Veldrid.TextureType.Texture2D));
                weightTexture.Name = "Heatmap Weight Texture";
            }

            return weightTexture;
        }
        
        public GradientType GradientType { get; set; }

        /// <summary>
        /// Unloads this layer's resources.
        /// </summary>
        public void Unload()
        {
            heatmapDistributionPipeline?.Dispose();
            heatmapDistributionPipeline = null;
            
            GradientAsset.Unload();
        }

        public void Load(Veldrid.CommandList cl)
        {
            GradientAsset.Load(cl);
        }

        /// <summary>
        /// Updates this layer.
        /// </summary>
        public IEnumerable<float> Update(Biome biome, Veldrid.CommandList cl)
        {
            // This is an iterator, so nothing here runs until the caller enumerates it. The
            // yielded floats are progress values passed up from the heatmap generation.
            var res = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
            
            //Get the weight texture
            var weightTex = GetWeightTexture();
            
            //Setup memory
            var graphics = WorldCreator.Renderer.Graphics;
            if (heatmapDistributionPipeline == null)
            {
                heatmapDistributionPipeline = new FilterDistributionPipeline(); 
            }

            DistributionSettings distributionSettings;
            // Biome gradients take their rules from the biome itself. Every other type uses the
            // gradient asset's rules.
            if (GradientType == GradientType.Biome)
                distributionSettings = biome.Gradient.GenerateDistribution();
            else
                distributionSettings = GradientAsset.GenerateDistribution();
            
            //Generate our heatmap
            foreach (var progress in GenerateHeatmap(biome, weightTex, distributionSettings)) 
                yield return progress;
        }

        /// <summary>
        /// Generates the heatmap result for the current distribution settings.
        /// </summary>
        private IEnumerable<float> GenerateHeatmap(Biome biome, Veldrid.Texture texture, DistributionSettings settings)
        {
            GeneratorData data = WorldCreator.Generator.GeneratorData;
            // If the generator list is already recording, its pending work is flushed and the list
            // is left open for the caller. Otherwise it is begun here and finished at the end of
            // this method.
            bool needsBegin = data.CommandList.CommandBufferBegun;
            if (!needsBegin)
                data.CommandList.Begin();
            else
            {
                WorldCreator.Renderer.FlushCommandsAndWait(data.CommandList);
            }

            foreach (var property in settings.RootDistribution.GetActiveProperties())
            {
                // Each active property records its own update and reports progress. The command
                // list stays open across these yields.
                foreach (var progress in property.Update(data.CommandList, texture.Width, texture.Height))
                    yield return progress;
            }

            //Update constant buffer
            data.ConstantBuffer.Data.BiomeIndex = (uint)biome.BiomeIndex;
            // The pass covers the whole weight texture, starting at the origin.
            data.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, (int)texture.Width, (int)texture.Height);
            data.ConstantBuffer.Update(data.CommandList);

            //Must do the standard memory barrier here
            data.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead, Vulkan.VkPipelineStageFlags.ComputeShader,
                Vulkan.VkPipelineStageFlags.ComputeShader);
            
            //Generate our distribution steps
            heatmapDistributionPipeline.Set(biome, settings?.RootDistribution);
            
            // The shared heatmap resources are refreshed from the pipeline before it generates
            // into them.
            WorldCreator.Generator.HeatmapDistributionResources.Update(heatmapDistributionPipeline);
            heatmapDistributionPipeline.Generate(data.CommandList, data, WorldCreator.Generator.HeatmapDistributionResources, null, settings.RootDistribution.GetActiveProperties());
            
            //Transfer it at the end
            data.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.TransferRead | Vulkan.VkAccessFlags.TransferWrite, Vulkan.VkPipelineStageFlags.ComputeShader,
                Vulkan.VkPipelineStageFlags.Transfer);
            
            // The result is copied out of the shared final texture. The barriers on either side of
            // the copy order it after the compute writes and before later shader reads.
            data.CommandList.CopyTexture(WorldCreator.Generator.HeatmapDistributionResources.FinalTexture, texture);
            
            //Back to the standard for other shaders to use it later on
            data.CommandList.Barrier(Vulkan.VkAccessFlags.TransferRead | Vulkan.VkAccessFlags.TransferWrite, Vulkan.VkAccessFlags.ShaderRead, Vulkan.VkPipelineStageFlags.Transfer,
                Vulkan.VkPipelineStageFlags.ComputeShader);
            
            // Only a list begun here is ended, submitted and waited on. A list the caller opened
            // is left for the caller to finish.
            if (!needsBegin)
            {
                data.CommandList.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(data.CommandList);
                WorldCreator.Renderer.Graphics.WaitForIdle();
            }
        }
    }
}
