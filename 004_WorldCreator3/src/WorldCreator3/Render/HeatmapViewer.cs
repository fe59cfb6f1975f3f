/*
 * Draws the generator's heatmap as an alpha-blended fullscreen overlay that samples the scene
 * depth and a private copy of the heatmap texture. Initialize builds the pipeline and shader and
 * has to run before Render. Render releases the copy and its resource set when the heatmap is
 * hidden or absent, and recreates the copy whenever the source size changes. It draws only while
 * the biome settings have a material texture or a filter selected. The resource set is rebuilt
 * when the copy is new or the scene depth texture has changed, in both cases after flushing
 * pending commands.
 */
using System;
using System.Numerics;
using Veldrid;
using Veldrid.Utilities;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Render
{
    public class HeatmapViewer : IDisposable
    {
        private ManagedConstantBuffer<ViewConstants> constantBuffer;
        private ManagedGraphicsPipeline pipeline;
        private ManagedShader shader;

        private ResourceSet resources;
        private Texture lastDepthTexture;
        private Texture heatmap;

        public HeatmapViewer()
        {
            constantBuffer = new ManagedConstantBuffer<ViewConstants>();
        }
        
        public void Initialize()
        {
            pipeline = new ManagedGraphicsPipeline();
            
            var graphics = WorldCreator.Renderer.Graphics;
            pipeline.Description.BlendState = BlendStateDescription.SingleAlphaBlend;
            // Depth test and depth write are off, and the outputs have no depth attachment; scene
            // depth reaches the shader only as the SceneDepth texture.
            pipeline.Description.DepthStencilState = new DepthStencilStateDescription(false, false, ComparisonKind.LessEqual);
            pipeline.Description.Outputs = new OutputDescription(null, new OutputAttachmentDescription(PixelFormat.R8_G8_B8_A8_UNorm));
            // Back faces are culled with clockwise as the front face, depth clipping is on and the
            // scissor test is off.
            pipeline.Description.RasterizerState = new RasterizerStateDescription(FaceCullMode.Back, PolygonFillMode.Solid, FrontFace.Clockwise, true, false);
            pipeline.Description.PrimitiveTopology = PrimitiveTopology.TriangleList;
            pipeline.Description.ResourceLayouts = new ResourceLayout[]
            {
                graphics.ResourceFactory.CreateResourceLayout(
                    new ResourceLayoutDescription(
                        new ResourceLayoutElementDescription("data", ResourceKind.UniformBuffer, ShaderStages.Vertex | ShaderStages.Fragment),
                        new ResourceLayoutElementDescription("SceneDepth", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
                        new ResourceLayoutElementDescription("Heatmap", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
                        new ResourceLayoutElementDescription("Sampler", ResourceKind.Sampler, ShaderStages.Fragment))
                )
            };
            
            string srcPath = WorldCreator.DataPath + @"/shaders/heatmap/";
            shader = ResourceHelper.LoadCompilableVertFragShader(srcPath + "HeatmapViewer.vert", srcPath + "HeatmapViewer.frag", new [] { pipeline});
            
            shader.Rebuild();
            pipeline.Rebuild();
            
            constantBuffer.Update(null);
        }
        
        public void Render(CommandList cl, Framebuffer fb)
        {
            if (!WorldCreator.User.ShowHeatmap || WorldCreator.Generator.Heatmap == null)
            {
                // The release happens once: afterwards resources is null, so later hidden frames
                // return straight away.
                if (resources != null)
                {
                    WorldCreator.Renderer.FlushCommandsAndWait(cl);
                    heatmap?.Dispose();
                    heatmap = null;

                    resources?.Dispose();
                    resources = null;
                }

                return;
            }

            Texture HeatmapSource = WorldCreator.Generator.Heatmap;
            bool recreateResourceSet = false;
            // Only width and height are compared. Depth, mip levels, layers, format, usage and
            // type are taken from the source only when the copy is created.
            if (heatmap == null || heatmap.Width != HeatmapSource.Width || heatmap.Height != HeatmapSource.Height)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(cl);
                heatmap?.Dispose();
                // The old set references the old copy, so it is dropped along with the copy and
                // rebuilt further down.
                resources?.Dispose();
                resources = null;
                heatmap = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(
                    HeatmapSource.Width,
                    HeatmapSource.Height,
                    HeatmapSource.Depth,
                    HeatmapSource.MipLevels,
                    HeatmapSource.ArrayLayers,
                    HeatmapSource.Format,
                    HeatmapSource.Usage,
                    HeatmapSource.Type
                ));
                recreateResourceSet = true;
            }
            
            BiomeSettings biomeSettings = WorldCreator.Properties.BiomeSettings;
            // Drawing needs a selection: either Materials with a chosen texture or Filters with a
            // chosen filter. Without one, nothing is bound or drawn this frame, although a resized
            // copy is still created above.
            if ((biomeSettings.SelectedProperty == BiomeProperty.Materials && biomeSettings.SelectedTexture != null) || 
                (biomeSettings.SelectedProperty == BiomeProperty.Filters && biomeSettings.SelectedFilter != null))
            {
                constantBuffer.Data.View = WorldCreator.SceneView.Camera.View;
                constantBuffer.Data.Projection = WorldCreator.SceneView.Camera.Projection;
                constantBuffer.Data.CameraPosition = WorldCreator.SceneView.Camera.Position;
                constantBuffer.Data.HeatmapFill = WorldCreator.User.HeatmapFill.ToVector4();
                constantBuffer.Data.backgroundColor = WorldCreator.User.HeatmapBackground.ToVector4();

                // Covers a copy that was created on an earlier frame while nothing was selected.
                // No set was built then, so one is built now.
                recreateResourceSet |= resources == null;
                if (recreateResourceSet || WorldCreator.SceneView.SceneDepthTexture != lastDepthTexture)
                {
                    WorldCreator.Renderer.FlushCommandsAndWait(cl);
                    resources?.Dispose();
                    
                    resources = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(pipeline.Description.ResourceLayouts[0],constantBuffer.DeviceBuffer, WorldCreator.SceneView.SceneDepthTexture, heatmap, WorldCreator.Renderer.Graphics.LinearSampler));
                    lastDepthTexture = WorldCreator.SceneView.SceneDepthTexture;
                }

                constantBuffer.Update(cl);
                // The copy is refreshed from the source whenever generation is idle, and also
                // right after the copy is created, so it is never drawn empty. While generating
                // with an unchanged size, the last copied contents stay on screen.
                if (!WorldCreator.IsGenerating | recreateResourceSet)
                    cl.CopyResampleTexture(HeatmapSource, heatmap);

                cl.SetFramebuffer(fb);
                cl.SetPipeline(pipeline.Pipeline);
                cl.SetFullViewport(0);
                cl.SetGraphicsResourceSet(0, resources);
                cl.Draw(3, 1, 0, 0);//fullscreenTriangle
            }
        }

        public void Dispose()
        {
            pipeline?.Dispose();
            shader?.Dispose();
        }

#pragma warning disable CS0649 // Field is bogus/never assigned, those are layouts for ID3D11
        /// <summary>
        /// Filled in by Render on each frame the overlay draws and uploaded by Update(cl). The
        /// field order sets the sequential layout behind the data uniform buffer.
        /// </summary>
        private struct ViewConstants
        {
            public Matrix4x4 View;
            public Matrix4x4 Projection;
            public Vector4 HeatmapFill;
            public Vector4 backgroundColor;
            public Vector3 CameraPosition;
        }
#pragma warning restore CS0649
    }
}
