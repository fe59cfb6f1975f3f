/*
 * Owns the Vulkan graphics device, the main command list and the off-screen main texture that
 * other passes render into. Presenting works in two steps. Resize creates the size-dependent
 * texture, framebuffer, resource set and pipeline. End then draws that texture onto the swapchain
 * with a full-screen pass and swaps buffers. The constructor prepares the pass's layout and
 * pipeline description, plus two small 4×4 textures. It clears one of them to white and waits for
 * that work to finish. FlushCommandsAndWait submits whatever is already recorded and blocks until
 * the GPU is idle.
 */
using System;
using System.Diagnostics;
using System.Text;
using Veldrid;
using Veldrid.Sdl2;
using Veldrid.SPIRV;
using Veldrid.StartupUtilities;
using WorldCreator3.Util.Extensions;
using StringExtensions;

namespace WorldCreator3.Render
{
    public class Renderer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Veldrid.Texture mainRenderTexture;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Framebuffer mainRenderTarget;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private CommandList mainCommandList;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private GraphicsDevice graphics;

        /// <summary>
        /// Stays 0 unless the constructor finds a login email to hash.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int srgb;

        private Pipeline normalPassPipeline;
        private Shader[] passShaders;

        private ResourceSet normalPassResourceSet;
        private ResourceLayout normalPassResourceLayout;

        private GraphicsPipelineDescription normalPassPipelineDescription;

        public Veldrid.Texture MainRenderTexture { get => mainRenderTexture; private set => mainRenderTexture = value; }
        public Framebuffer MainRenderTarget { get => mainRenderTarget; private set => mainRenderTarget = value; }
        public CommandList MainCommandList { get => mainCommandList; private set => mainCommandList = value; }

        public GraphicsDevice Graphics { get => graphics; private set => graphics = value; }
        public int Srgb { get => srgb; private set => srgb = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Veldrid.Texture emptyTexture;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Veldrid.Texture whiteTexture;

        public Veldrid.Texture EmptyTexture { get => emptyTexture; }
        public Veldrid.Texture WhiteTexture { get => whiteTexture; }

        public Renderer(Sdl2Window window)
        {
            srgb = 0;
            bool debugMode = false;
            graphics = VeldridStartup.CreateGraphicsDevice(window, new GraphicsDeviceOptions(debugMode, selectDeviceCallback:WorldCreator.SelectDeviceCallback), GraphicsBackend.Vulkan);
            mainCommandList = graphics.ResourceFactory.CreateCommandList();

            // The null-conditional chain yields null when there is no login or no email. Otherwise
            // it keeps the first min(length, 27) characters, trims them and lowercases them; a
            // 30-character email keeps 27 characters.
            var username = WorldCreator.Login?.UserEmail?[..WorldCreator3.Util.Extensions.IntExtensions.Min(WorldCreator.Login.UserEmail.Length, 27)].Trim().ToLowerInvariant();
            if (username != null) srgb = StringHelpers.ComputeHash(username);

			// Only the description is kept here, because its Outputs come from the swapchain and
			// the pipeline itself is built in Resize.
			normalPassPipelineDescription = new GraphicsPipelineDescription();
			normalPassPipelineDescription.BlendState = BlendStateDescription.SingleDisabled;
			normalPassPipelineDescription.DepthStencilState = new DepthStencilStateDescription(false, false, ComparisonKind.LessEqual);
			// With culling off, the triangle's winding order cannot discard it.
			normalPassPipelineDescription.RasterizerState = new RasterizerStateDescription(FaceCullMode.None, PolygonFillMode.Solid, FrontFace.CounterClockwise, false, false);
			normalPassPipelineDescription.PrimitiveTopology = PrimitiveTopology.TriangleList;

			var vertexShaderDesc = new ShaderDescription(ShaderStages.Vertex, Encoding.UTF8.GetBytes(@"/Shaders/FullscreenPass.vert"), "VS");
            var fragmentShaderDesc = new ShaderDescription(ShaderStages.Fragment, Encoding.UTF8.GetBytes(@"/Shaders/NormalPass.frag"), "FS");
            passShaders = graphics.ResourceFactory.CreateFromSpirv(vertexShaderDesc, fragmentShaderDesc, new CrossCompileOptions(true, true));
			// Texture and sampler are listed in this order, and the resource set built in Resize
			// supplies them in the same order.
			normalPassResourceLayout = graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
				new ResourceLayoutElementDescription("Tex", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
				new ResourceLayoutElementDescription("Sampler", ResourceKind.Sampler, ShaderStages.Fragment)
				));
			normalPassPipelineDescription.ResourceLayouts = new[] { normalPassResourceLayout };
			normalPassPipelineDescription.ShaderSet = new ShaderSetDescription(Array.Empty<VertexLayoutDescription>(), passShaders);

			// Create empty texture
			emptyTexture = graphics.ResourceFactory.CreateTexture(new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Height = 4,
                Width = 4,
                ArrayLayers = 1,
                MipLevels = 1,
                Format = PixelFormat.R8_G8_B8_A8_UNorm,
                Usage = TextureUsage.Sampled | TextureUsage.Storage,
                SampleCount = TextureSampleCount.Count1,
                Depth = 1
			});

            // This texture gets its white contents from the GPU clear recorded below.
            whiteTexture = graphics.ResourceFactory.CreateTexture(new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Height = 4,
                Width = 4,
                ArrayLayers = 1,
                MipLevels = 1,
                Format = PixelFormat.R8_G8_B8_A8_UNorm,
                Usage = TextureUsage.Sampled,
                SampleCount = TextureSampleCount.Count1,
                Depth = 1
            });

            {
                // This is a one-off submission, and waiting for idle makes sure the clear has
                // finished and the command list is free for later Begin calls.
                mainCommandList.Begin();
                mainCommandList.ClearTexture(whiteTexture, RgbaFloat.White);
                mainCommandList.End();
                graphics.SubmitCommands(mainCommandList);
                graphics.WaitForIdle();
            }
        }

        /// <summary>
        /// Disposes the old size-dependent objects before recreating them at the new size. It must
        /// run at least once before End, which uses the pipeline and resource set made here.
        /// </summary>
        public void Resize(int width, int height)
        {
            mainRenderTarget?.Dispose();
            mainRenderTexture?.Dispose();
            normalPassResourceSet?.Dispose();
            normalPassPipeline?.Dispose();

            // The swapchain is resized first, so the OutputDescription read below matches its new
            // state.
            graphics.ResizeMainWindow((uint)width, (uint)height);

            // Usage includes RenderTarget so passes can draw into this texture, and Sampled so
            // End's pass can read it.
            mainRenderTexture = graphics.ResourceFactory.CreateTexture(new TextureDescription((uint)width, (uint)height, 1, 1, 1, PixelFormat.R8_G8_B8_A8_UNorm, TextureUsage.Sampled | TextureUsage.RenderTarget, TextureType.Texture2D));
			mainRenderTarget = graphics.ResourceFactory.CreateFramebuffer(new FramebufferDescription(null, mainRenderTexture));

			normalPassResourceSet = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(normalPassResourceLayout, mainRenderTexture, graphics.LinearSampler));
			normalPassPipelineDescription.Outputs = graphics.SwapchainFramebuffer.OutputDescription;
			normalPassPipeline = graphics.ResourceFactory.CreateGraphicsPipeline(normalPassPipelineDescription);
		}

		/// <summary>
		/// Falls back to the main command list when none is given. It ends and submits the list
		/// only if recording had begun, and always waits for the device to go idle.
		/// </summary>
		public void FlushCommandsAndWait(CommandList cl = null, bool restart = true, bool beginIfNotStarted = false)
        {
            cl ??= MainCommandList;

            var started = cl.CommandBufferBegun;
            if (started)
            {
                cl.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(cl);
            }
            WorldCreator.Renderer.Graphics.WaitForIdle();
            
            // With restart true and started true, the list is begun again. With started false, it
            // is begun only when beginIfNotStarted is true; for example, the defaults on an idle
            // list leave it unbegun.
            if ((restart && started) || beginIfNotStarted) cl.Begin();
        }

        public void Begin()
        {
		}

        /// <summary>
        /// Begins the main command list itself, so the list must not already be recording when End
        /// is called. It then draws the main texture onto the swapchain framebuffer with three
        /// vertices.
        /// </summary>
        public void End()
        {
            mainCommandList.Begin();
            mainCommandList.SetFramebuffer(graphics.SwapchainFramebuffer);
            mainCommandList.SetFullViewport(0);
            mainCommandList.SetFullScissorRect(0);
            mainCommandList.SetPipeline(normalPassPipeline);
            mainCommandList.SetGraphicsResourceSet(0, normalPassResourceSet);
            mainCommandList.Draw(3);
            mainCommandList.End();
            graphics.SubmitCommands(mainCommandList);

            // The frame is presented only after the commands that draw it have been submitted.
            WorldCreator.Renderer.Graphics.SwapBuffers();
        }
    }
}
