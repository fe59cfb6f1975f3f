/*
 * Runs the compute shader from clear.comp over two read-write textures taken from a GeneratorData.
 * Initialize must run before Update, since it builds the two-binding layout and the 32×32
 * pipeline. Update records on the data's own command list, sizes the dispatch from Texture0, and
 * ends with a barrier so later compute passes see the writes.
 */
using System;
using Veldrid;
using Vulkan;
using WorldCreator3.Render;
using ManagedShader = WorldCreator3.Render.ManagedShader;

namespace WorldCreator3.Generating.Biomes
{
    public class ClearPipeline
    {
        private ManagedComputePipeline pipeline;
        private ResourceSet resourceSet;

        private Texture texture;


        public void Initialize()
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;

            pipeline = new ManagedComputePipeline();
            pipeline.Description.ThreadGroupSizeX = 32;
            pipeline.Description.ThreadGroupSizeY = 32;
            pipeline.Description.ThreadGroupSizeZ = 1;
            pipeline.Description.ResourceLayouts = new[]
            {
                gd.ResourceFactory.CreateResourceLayout(
                    new ResourceLayoutDescription(
                        new ResourceLayoutElementDescription("texture0", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("texture1", ResourceKind.TextureReadWrite, ShaderStages.Compute)))
            };

            ManagedShader shader = WorldCreator3.Util.ResourceHelper.LoadCompilableComputeShader(
                WorldCreator.DataPath + "Generator/clear.comp", pipeline);

            pipeline.Rebuild();
        }

        public void Update(GeneratorData data)
        {

            CommandList cl = data.CommandList;
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;

            // The set is rebuilt when none exists or the stored texture matches neither input.
            // Only Texture0 is remembered, so if the two textures swap places the existing set is
            // kept.
            if (resourceSet == null || texture != data.Texture0 && texture != data.Texture1)
            {
                resourceSet?.Dispose();
                resourceSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    pipeline.Description.ResourceLayouts[0], data.Texture0, data.Texture1));

                texture = data.Texture0;
            }

            cl.SetPipeline(pipeline);
            cl.SetComputeResourceSet(0, resourceSet);
            // Rounds up to cover Texture0, e.g. 512×512 gives 16×16 groups.
            cl.Dispatch((uint)MathF.Ceiling((float)data.Texture0.Width / pipeline.Description.ThreadGroupSizeX),
                (uint)MathF.Ceiling((float)data.Texture0.Height / pipeline.Description.ThreadGroupSizeY), 1);

            cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderWrite | VkAccessFlags.ShaderRead,
                       VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        }
    }
}
