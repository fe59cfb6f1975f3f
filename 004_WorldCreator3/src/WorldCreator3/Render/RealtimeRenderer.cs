/*
 * Builds a graphics pipeline that draws into the shared main render target and records one
 * full-screen draw per Render call. The constructor fills in every pipeline description setting
 * first. It then loads a shader from a vertex file and a compute file, passes it that pipeline,
 * and calls Rebuild. Render records its commands into the renderer's main command list. It relies
 * on a resource set whose layout matches the one given to the constructor.
 */
using Veldrid;

namespace WorldCreator3.Render
{
    public class RealtimeRenderer
    {
        private readonly ManagedGraphicsPipeline realtimeRenderPipeline;
        private readonly ManagedShader realtimeRenderShader;

        public RealtimeRenderer(ResourceLayout resourceLayout)
        {
            var gd = WorldCreator.Renderer.Graphics;
            var rf = gd.ResourceFactory;
            var dataFolder = WorldCreator.DataPath;

            realtimeRenderPipeline = new ManagedGraphicsPipeline();
            realtimeRenderPipeline.Description.BlendState = BlendStateDescription.SingleOverrideBlend;
            // Depth testing and writing are both on, and a fragment passes when its depth is less
            // than or equal to the stored value.
            realtimeRenderPipeline.Description.DepthStencilState = new DepthStencilStateDescription(true, true, ComparisonKind.LessEqual);
            realtimeRenderPipeline.Description.Outputs = new OutputDescription(null, new OutputAttachmentDescription(PixelFormat.R8_G8_B8_A8_UNorm));
            realtimeRenderPipeline.Description.RasterizerState = new RasterizerStateDescription(FaceCullMode.Back, PolygonFillMode.Solid, FrontFace.Clockwise, true, false);
            realtimeRenderPipeline.Description.PrimitiveTopology = PrimitiveTopology.TriangleList;
            realtimeRenderPipeline.Description.ResourceLayouts = new[] { resourceLayout };

            // The shader receives the pipeline, so the description above has to be complete before
            // this call and Rebuild.
            realtimeRenderShader = ManagedShader.FromFile(dataFolder + @"/Shaders/FullscreenPass.vert", dataFolder + @"/Shaders/Compute/RealtimeRender.comp", new[] { realtimeRenderPipeline });
            realtimeRenderShader.Rebuild();
        }

        public void Resize(Framebuffer frameBuffer)
        {
        }

        public void Render(ResourceSet resourceSet)
        {
            var renderer = WorldCreator.Renderer;
            var gd = renderer.Graphics;
            var cl = renderer.MainCommandList;

            // MainRenderTarget is only created by Renderer.Resize, so that must have run before
            // the first Render.
            cl.SetFramebuffer(renderer.MainRenderTarget);
            cl.SetPipeline(realtimeRenderPipeline);
            cl.SetFullViewport(0);
            cl.SetGraphicsResourceSet(0, resourceSet);
            // No vertex buffer is bound, so the three vertices of this triangle must get their
            // positions from the vertex shader.
            cl.Draw(3);
        }

		/// <summary>
		/// Disposes the pipeline and the shader that the constructor created.
		/// </summary>
		public void Dispose()
        {
            realtimeRenderPipeline.Dispose();
            realtimeRenderShader.Dispose();
		}
    }
}
