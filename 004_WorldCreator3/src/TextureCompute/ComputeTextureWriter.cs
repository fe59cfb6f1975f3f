/*
 * Runs a compute shader that reads one texture and writes a preview into another, passing a slice
 * index through a constant buffer. WriteSlice builds the pipeline description, shader and buffer
 * on its first call. It then keeps one resource set for the last source and target pair and
 * rebuilds it only when either one changes. Each call records a dispatch of 32 by 32 thread groups
 * that covers the whole target.
 */
using Dispatch;
using Veldrid;
using Veldrid.Utilities;
using WorldCreator3;
using WorldCreator3.Render;
using WorldCreator3.Util;

namespace TextureCompute
{
    using WorldCreator = WorldCreator3.WorldCreator;

    class ComputeTextureWriter : ManagedComputePipeline
    {
        private Texture lastSrc;
        private Texture lastTarget;
        private ResourceSet resources;
        
        private ManagedShader shader;

        private bool Presented;
        private ManagedConstantBuffer<SliceConstants> constantBuffer;
        
        public void InitializeResources()
        {
            var graphics = WorldCreator.Renderer.Graphics;
            
            // The thread group size of 32 by 32 by 1 has to agree with the division by 32 in
            // WriteSlice's dispatch. The four layout entries are in the same order as the
            // resources bound in WriteSlice: buffer, source, target, sampler.
            this.Description = new ComputePipelineDescription()
            {
                
                ThreadGroupSizeX = 32,
                ThreadGroupSizeY = 32,
                ThreadGroupSizeZ = 1,
                ResourceLayouts =  new[]
                {
                    graphics.ResourceFactory.CreateResourceLayout(
                        new ResourceLayoutDescription(
                            new ResourceLayoutElementDescription("data",ResourceKind.UniformBuffer, ShaderStages.Compute),
                            new ResourceLayoutElementDescription("computeFinal",ResourceKind.TextureReadOnly, ShaderStages.Compute),
                            new ResourceLayoutElementDescription("intoTexture",ResourceKind.TextureReadWrite, ShaderStages.Compute),
                            new ResourceLayoutElementDescription("Sampler",ResourceKind.Sampler, ShaderStages.Compute)
                            )
                        )
                }
            };
            string path = WorldCreator.DataPath + @"/Shaders/3dview/generator/";
            shader = ResourceHelper.LoadCompilableComputeShader(path + "Generate3DPreview.hlsl", new ManagedComputePipeline[] { this});

            // Marks setup as done, so WriteSlice calls InitializeResources only once.
            Presented = true;
            constantBuffer = new ManagedConstantBuffer<SliceConstants>();

            constantBuffer.Update(null);
        }

        
        public void WriteSlice(CommandList cl, Texture src, Texture target, int ChunkIndex)
        {
            if (!Presented)
            {
                InitializeResources();
            }

            // Written before the Update(cl) call below, so each dispatch carries its own chunk
            // index.
            constantBuffer.Data.SliceIndex = ChunkIndex;
            if (lastSrc != src || lastTarget != target)
            {
                // Flushing and waiting before disposing keeps the old set from being freed while
                // commands already recorded still refer to it.
                WorldCreator.Renderer.FlushCommandsAndWait(cl);
                resources?.Dispose();
                
                resources = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(Description.ResourceLayouts[0],
                    constantBuffer.DeviceBuffer, src, target, WorldCreator.Renderer.Graphics.LinearSampler));
            }

            lastSrc = src;
            lastTarget = target;

            constantBuffer.Update(cl);
            
            cl.SetPipeline(Pipeline);
            cl.SetComputeResourceSet(0, resources);
            
            // Group counts round up so that partial tiles are covered. For example, a 100 by 64
            // target gives ceil(3.125) = 4 by 2 groups, with a depth of 1.
            cl.Dispatch(FloatExtensions.CeilUInt(target.Width / 32f), FloatExtensions.CeilUInt(target.Height / 32f), 1);
        }

        public override void Dispose()
        {
            base.Dispose();
            shader?.Dispose();
        }

#pragma warning disable CS0649
        private struct SliceConstants
        {
            public int SliceIndex;
        }
#pragma warning restore CS0649
    }
}
