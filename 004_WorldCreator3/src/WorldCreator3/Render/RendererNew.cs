/*
 * Renders the scene progressively with a compute shader, then composes the result onto the main
 * render target. Each pass of the compute shader adds one sample, counted in accumulatedSamples,
 * and writes into the float texture outputBuffer. The constructor loads noise textures and builds
 * both pipelines. Resize creates the size-dependent textures and compute binding set, so it must
 * run before the first Render. Each Render refills TraceConstants from scene settings for every
 * sample, switches shader variants through specialization constants, and dispatches. It then fills
 * ComposeConstants and draws one triangle, optionally reading a bloom result instead of
 * outputBuffer. Reset only raises a flag; the next Render zeroes the sample count.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Numerics;
using WorldCreator3.Util;
using System.IO.Compression;
using System;
using System.Collections.Generic;
using WorldCreator3;
using static Vulkan.VulkanNative;
using Vulkan;
using Veldrid;
using WorldCreator3.Core.Types;
using Vector3 = System.Numerics.Vector3;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Settings;
using Dispatch;

namespace WorldCreator3.Render;
[Localizable(false)]
public class RendererNew
{
    /// <summary>
    /// CPU-side trace uniforms; Data.accumulatedSamples survives across frames and is the count
    /// exposed by Samples, until a reset zeroes it.
    /// </summary>
    private ManagedConstantBuffer<TraceConstants> computeShaderConstants;
    /// <summary>
    /// Uniforms of the final compose pass, bound as constantsF in finalPipeline's only layout and
    /// refilled at the end of every Render.
    /// </summary>
    private ManagedConstantBuffer<ComposeConstants> bloomShaderConstants;
    private ManagedComputePipeline computePipeline;
    private ManagedGraphicsPipeline finalPipeline;
    private BloomPipeline bloomRenderer;
    private ManagedShader trace;
    private ManagedShader screenQuad;
    /// <summary>
    /// Compute binding set 1; it references outputBuffer and sceneDepthBuffer, so Resize rebuilds
    /// it each time those textures are replaced.
    /// </summary>
    private ResourceSet sceneFilter;
    /// <summary>
    /// Compose-pass resource set; Render disposes and recreates it every call because its source
    /// texture can change.
    /// </summary>
    private ResourceSet modifierSet;
    /// <summary>
    /// RGBA32 float image the compute passes write and the compose pass or bloom reads; sized to
    /// the framebuffer in Resize.
    /// </summary>
    private Texture outputBuffer;
    private Texture sceneDepthBuffer;
    private Sampler repeatSampler;
    private Texture noise01;
    private Texture noise02;
    private Texture blue01;
    private Texture blue02;
    private Sampler repeatSampler3D;
    private Sampler noiseSampler3D;
    /// <summary>
    /// Rectangles as (x, y, width, height) paired with a texture; RenderDebug appends and
    /// ClearDebug empties the list.
    /// </summary>
    private readonly List<(Vector4, Texture)> debugRects = new();

    /// <summary>
    /// Resize disposes and replaces this texture, so a reference taken before a resize points to a
    /// disposed texture.
    /// </summary>
    public Texture SceneDepthTexture => sceneDepthBuffer;

    /// <summary>
    /// Counts samples since the last reset; the next Render after Reset sets it back to 0 before
    /// adding new ones.
    /// </summary>
    public uint Samples => computeShaderConstants.Data.accumulatedSamples;

    /// <summary>
    /// When set, Render adds no samples once more than 20 have accumulated. It also uses the
    /// background and grid colors and sets specialization constant 3.
    /// </summary>
    public bool FastRender { get; set; } = false;

    /// <summary>
    /// Starts true so the first Render begins from zero samples; Reset sets it again.
    /// </summary>
    private bool reset = true;

    public void RenderDebug(float x, float y, float width, float height, Texture tex)
    {
        debugRects.Add((new(x, y, width, height), tex));
    }

    public void ClearDebug()
    {
        debugRects.Clear();
    }

    /// <summary>
    /// Builds everything that does not depend on framebuffer size. resourceLayout becomes compute
    /// binding set 0, so the set later passed to Render must match it.
    /// </summary>
    public RendererNew(ResourceLayout resourceLayout)
    {
        var graphics = WorldCreator.Renderer.Graphics;
        var factory = graphics.ResourceFactory;
        var folder = WorldCreator.DataPath;

        computeShaderConstants = new();
        computeShaderConstants.Update(null);

        bloomShaderConstants = new();
        bloomShaderConstants.Update(null);

        // Linear filtering with wrap addressing on U, V and W, used for repeatSampler.
        SamplerDescription samplerDescription = SamplerDescription.Linear;
        samplerDescription.AddressModeU = SamplerAddressMode.Wrap;
        samplerDescription.AddressModeV = SamplerAddressMode.Wrap;
        samplerDescription.AddressModeW = SamplerAddressMode.Wrap;


        repeatSampler = graphics.ResourceFactory.CreateSampler(samplerDescription);

        byte[] noise01Bytes = WorldCreator3.Util.ResourceHelper.LoadFileBytes(WorldCreator.DataPath + "byteyard\\noise1.png");
        // The image is decoded to RGBA32 float texels. At 16 bytes per texel, this needs
        // 256 * 64 * 16 = 262144 bytes.
        noise01 = graphics.ResourceFactory.CreateTexture(new TextureDescription(256, 64, 1, 1, 1, PixelFormat.R32_G32_B32_A32_Float, TextureUsage.Sampled, TextureType.Texture2D));
        graphics.UpdateTexture(noise01, DecodeTexels(noise01Bytes), 0, 0, 0, 256, 64, 1, 0, 0);

        byte[] noise02Bytes = WorldCreator3.Util.ResourceHelper.LoadFileBytes(WorldCreator.DataPath + "byteyard\\noise2.png");
        noise02 = graphics.ResourceFactory.CreateTexture(new TextureDescription(64, 16, 1, 1, 1, PixelFormat.R32_G32_B32_A32_Float, TextureUsage.Sampled, TextureType.Texture2D));
        graphics.UpdateTexture(noise02, DecodeTexels(noise02Bytes), 0, 0, 0, 64, 16, 1, 0, 0);

        // The 3D textures need 256 * 128 * 32 texels, but DecodeTexels returns only the image's
        // Width * Height. The file must therefore hold 32 slices of 256 x 128 stacked vertically,
        // i.e. a 256 x 4096 image.
        byte[] blue01Bytes = WorldCreator3.Util.ResourceHelper.LoadFileBytes(WorldCreator.DataPath + "byteyard\\blue_octaves.png");
        blue01 = graphics.ResourceFactory.CreateTexture(new TextureDescription(256, 128, 32, 1, 1, PixelFormat.R32_G32_B32_A32_Float, TextureUsage.Sampled, TextureType.Texture3D));
        graphics.UpdateTexture(blue01, DecodeTexels(blue01Bytes), 0, 0, 0, 256, 128, 32, 0, 0);

        byte[] blue02Bytes = WorldCreator3.Util.ResourceHelper.LoadFileBytes(WorldCreator.DataPath + "byteyard\\blue_cells.png");
        blue02 = graphics.ResourceFactory.CreateTexture(new TextureDescription(256, 128, 32, 1, 1, PixelFormat.R32_G32_B32_A32_Float, TextureUsage.Sampled, TextureType.Texture3D));
        graphics.UpdateTexture(blue02, DecodeTexels(blue02Bytes), 0, 0, 0, 256, 128, 32, 0, 0);

        // The same description is changed to clamp, so repeatSampler3D and noiseSampler3D both
        // clamp on all three axes while keeping linear filtering.
        samplerDescription.AddressModeU = SamplerAddressMode.Clamp;
        samplerDescription.AddressModeV = SamplerAddressMode.Clamp;
        samplerDescription.AddressModeW = SamplerAddressMode.Clamp;

        repeatSampler3D = graphics.ResourceFactory.CreateSampler(samplerDescription);

        noiseSampler3D = graphics.ResourceFactory.CreateSampler(samplerDescription);


        computePipeline = new();
        // Set 0 is the caller's layout; set 1 lists eleven bindings that Resize fills, in this
        // same order, in sceneFilter.
        computePipeline.Description.ResourceLayouts = new ResourceLayout[] {
            resourceLayout,
            graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
            new ResourceLayoutElementDescription("constants", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("maps", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("splats", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("gradients", ResourceKind.Sampler, ShaderStages.Compute),
            new ResourceLayoutElementDescription("input", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("output", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("sceneResultImage", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("clampSampler", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("repeatSampler", ResourceKind.Sampler, ShaderStages.Compute),
            new ResourceLayoutElementDescription("repeatSampler3D", ResourceKind.Sampler, ShaderStages.Compute),
            new ResourceLayoutElementDescription("sceneDepthImage", ResourceKind.TextureReadOnly, ShaderStages.Compute)
            ))
        };
        // Five boolean specialization constants with IDs 0 to 4. Render sets them from
        // displacement, water, cloud density, FastRender and texture height blending, and rebuilds
        // when any differs.
        computePipeline.SpecializationConstants = new SpecializationConstant[] { new SpecializationConstant(0, true), new SpecializationConstant(1, true), new SpecializationConstant(2, true), new SpecializationConstant(3, true), new SpecializationConstant(4, false) };
        // Dispatch divides the output size by these 32 x 32 thread groups, rounding up.
        computePipeline.Description.ThreadGroupSizeX = 32;
        computePipeline.Description.ThreadGroupSizeY = 32;
        computePipeline.Description.ThreadGroupSizeZ = 1;

        trace = ResourceHelper.LoadCompilableComputeShader(folder + "byteyard\\shaders\\shader.comp", new[] { computePipeline });
        trace.Rebuild();

        // Rebuilds the pipeline for each of the 2 * 2 * 2 = 8 combinations of constants 0 to 2,
        // with constants 3 and 4 at their initial values. After the loop, constants 0 to 2 all
        // hold 1.
        for (var i = 0; i < 2; i++)
        {
            computePipeline.SpecializationConstants[0].Data = (ulong)i;
            for (var j = 0; j < 2; j++)
            {
                computePipeline.SpecializationConstants[1].Data = (ulong)j;
                for (var k = 0; k < 2; k++)
                {
                    computePipeline.SpecializationConstants[2].Data = (ulong)k;
                    computePipeline.Rebuild();
                }
            }
        }
        // Compose pipeline writing a single RGBA8 UNorm color target, culling back faces with
        // clockwise front faces.
        finalPipeline = new();
        finalPipeline.Description.BlendState = BlendStateDescription.SingleDisabled;
        finalPipeline.Description.DepthStencilState = new(true, true, ComparisonKind.LessEqual);
        finalPipeline.Description.Outputs = new OutputDescription(null, new OutputAttachmentDescription(PixelFormat.R8_G8_B8_A8_UNorm));
        finalPipeline.Description.RasterizerState = new(FaceCullMode.Back, PolygonFillMode.Solid, FrontFace.Clockwise, true, false);
        finalPipeline.Description.PrimitiveTopology = PrimitiveTopology.TriangleList;
        finalPipeline.Description.ResourceLayouts = new ResourceLayout[] {
            graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
            new ResourceLayoutElementDescription("constantsF", ResourceKind.UniformBuffer, ShaderStages.Fragment),
            new ResourceLayoutElementDescription("lastFrame", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
            new ResourceLayoutElementDescription("pointSampler", ResourceKind.Sampler, ShaderStages.Fragment)
            ))
        };

        // The vertex shader comes from the engine folder and the fragment shader from byteyard;
        // both feed finalPipeline.
        screenQuad = ResourceHelper.LoadCompilableVertFragShader(folder + "engine\\shaders\\screenQuad.vert", folder + "byteyard\\shaders\\screenQuad.frag", new[] { finalPipeline });
        screenQuad.Rebuild();

        bloomRenderer = new();
    }

    /// <summary>
    /// Decodes an image file to RGBA32 float texels, row by row; a 3D texture's slices stand one
    /// under the other.
    /// </summary>
    private static SixLabors.ImageSharp.PixelFormats.RgbaVector[] DecodeTexels(byte[] bytes)
    {
        using var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.RgbaVector>(bytes);
        // CopyPixelDataTo fills the array row by row; each RgbaVector is four floats, matching the
        // R32_G32_B32_A32_Float textures it is uploaded to.
        var texels = new SixLabors.ImageSharp.PixelFormats.RgbaVector[image.Width * image.Height];
        image.CopyPixelDataTo(texels);
        return texels;
    }

    /// <summary>
    /// Must run once before Render, which reads outputBuffer's size and binds sceneFilter, both
    /// created only here. Every resize replaces the accumulation texture.
    /// </summary>
    public void Resize(Framebuffer frameBuffer)
    {
        // Waits for the GPU so the textures and resource set disposed below are no longer in use
        // by queued commands.
        WorldCreator.Renderer.Graphics.WaitForIdle();

        outputBuffer?.Dispose();
        outputBuffer = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new(
                    frameBuffer.Width, frameBuffer.Height, 1, 1, 1, PixelFormat.R32_G32_B32_A32_Float, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
        // The new resolution reaches the GPU only when Render next calls Update on the constant
        // buffer.
        computeShaderConstants.Data.resolution = new(frameBuffer.Width, frameBuffer.Height);
        outputBuffer.Name = nameof(outputBuffer);

        sceneDepthBuffer?.Dispose();
        sceneDepthBuffer = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new(
                    frameBuffer.Width, frameBuffer.Height, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
        sceneDepthBuffer.Name = nameof(sceneDepthBuffer);

        sceneFilter?.Dispose();
        // Veldrid matches these resources to layout set 1 by position, not by element name. For
        // example, outputBuffer fills the second slot (maps), and blue01 fills both the seventh
        // and the last slot.
        sceneFilter = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                computePipeline.Description.ResourceLayouts[1],
            computeShaderConstants.DeviceBuffer,
            outputBuffer,
            sceneDepthBuffer,
            repeatSampler,
            noise01,
            noise02,
            blue01,
            blue02,
            repeatSampler3D,
            noiseSampler3D,
            blue01
        ));
    }

    /// <summary>
    /// Only flags the restart; accumulatedSamples is zeroed at the start of the next Render.
    /// </summary>
    public void Reset(bool geometryChanged)
    {
        reset = true;
    }

    /// <summary>
    /// resourceSet becomes compute binding set 0 and must match the constructor's layout. Each loop
    /// pass adds one sample, and the compose pass runs once afterwards, even if the loop added
    /// none.
    /// </summary>
    public void Render(ResourceSet resourceSet)
    {
        var renderer = WorldCreator.Renderer;
        var graphics = renderer.Graphics;
        var commands = renderer.MainCommandList;

        if (reset)
        {
            reset = false;
            computeShaderConstants.Data.accumulatedSamples = 0;
        }

        // ProgressiveSpeed scales the sample count: a speed of 0.5 gives (int)2.5 + 1 = 3 passes,
        // and a speed of 0 still gives 1.
        var samplesPerFrame = (int)(WorldCreator.Properties.Scene.ProgressiveSpeed * 5) + 1;

        // With no passes, this frame only recomposes the existing accumulation, so FastRender caps
        // the cost once 21 or more samples exist.
        if (FastRender && Samples > 20)
            samplesPerFrame = 0;

        // Each pass refills every constant, increments accumulatedSamples and uploads before
        // dispatching, so each dispatch sees its own sample number.
        for (int i = 0; i < samplesPerFrame; i++)
        {
            Camera camera = WorldCreator.SceneView.Camera;
            camera.Fov = WorldCreator.Properties.Scene.FieldOfView;
            // System.Numerics multiplies row vectors, so View * Projection applies the view first.
            // If the product cannot be inverted, Invert returns false and leaves a NaN matrix in
            // the constant.
            Matrix4x4.Invert(camera.View * camera.Projection, out computeShaderConstants.Data.inverseViewProjection);
            computeShaderConstants.Data.skyStrength = WorldCreator.Properties.Scene.SkyStrength;
            computeShaderConstants.Data.sunStrength = WorldCreator.User.SunEnabled ? WorldCreator.Properties.Scene.SunStrength : 0;
            computeShaderConstants.Data.sunSize = WorldCreator.Properties.Scene.SunSize;
            computeShaderConstants.Data.shadowSoftness = WorldCreator.Properties.Scene.ShadowSoftness;
            computeShaderConstants.Data.traceExposure = WorldCreator.Properties.Scene.Exposure;
            // A radius of 10 gives 10 * 0.005 = 0.05; with depth of field off, the aperture is 0.
            computeShaderConstants.Data.lensAperture = WorldCreator.Properties.Scene.ApertureRadius * 0.005f * (WorldCreator.Properties.Scene.DofEnabled ? 1 : 0);
            computeShaderConstants.Data.fovScale = FloatExtensions.DegreesToRadians(WorldCreator.Properties.Scene.FieldOfView);
            // Expressed relative to the terrain base width: a focal distance of 500 on a base
            // width of 1000 gives 0.5.
            computeShaderConstants.Data.focalDistanceNormalized = WorldCreator.Properties.Scene.FocalDistance / WorldCreator.Properties.TerrainBase.GetBaseWidth();
            // Maps scattering from 0..1 onto -1..1: 0 gives -1, 0.5 gives 0, and 1 gives 1.
            computeShaderConstants.Data.cloudScatter = WorldCreator.Properties.Scene.CloudScattering * 2 - 1;
            computeShaderConstants.Data.pixelThreshold = WorldCreator.Properties.Scene.PixelThreshold;
            computeShaderConstants.Data.cloudQuality = WorldCreator.Properties.Scene.CloudQuality;

            computeShaderConstants.Data.cloudCoverage = WorldCreator.Properties.Scene.CloudCoverage;
            // Disabling clouds zeroes density, which also turns specialization constant 2 off
            // below.
            computeShaderConstants.Data.cloudDensity = WorldCreator.Properties.Scene.CloudDensity * (WorldCreator.Properties.Scene.CloudsEnabled ? 1 : 0);
            computeShaderConstants.Data.cloudScale = WorldCreator.Properties.Scene.CloudScale;
            computeShaderConstants.Data.cloudDetailScale = WorldCreator.Properties.Scene.CloudDetailScale;
            computeShaderConstants.Data.cloudHeight = WorldCreator.Properties.Scene.CloudHeight;
            computeShaderConstants.Data.cloudHeightOffset = WorldCreator.Properties.Scene.CloudHeightOffset;
            computeShaderConstants.Data.cloudOffsetX = WorldCreator.Properties.Scene.CloudOffsetX;
            computeShaderConstants.Data.cloudOffsetZ = WorldCreator.Properties.Scene.CloudOffsetZ;
            computeShaderConstants.Data.cloudBorder = WorldCreator.Properties.Scene.CloudBorder;
            computeShaderConstants.Data.cloudAtmosphere = WorldCreator.Properties.Scene.CloudAtmosphere;
            computeShaderConstants.Data.cloudAtmosphereHeight = WorldCreator.Properties.Scene.CloudAtmosphereHeight;
            computeShaderConstants.Data.cloudSkylightFactor = WorldCreator.Properties.Scene.CloudSkylightFactor;
            computeShaderConstants.Data.cloudWeatherScale = WorldCreator.Properties.Scene.CloudWeatherScale;

            // Scaled and floored at zero: a height of 250 gives 0.5, and any negative height gives
            // 0.
            computeShaderConstants.Data.waterHeight = Math.Max(WorldCreator.Properties.Scene.WaterHeight * 0.002f, 0);
            computeShaderConstants.Data.waterOffset = -WorldCreator.Properties.Scene.WaterOffset;
            computeShaderConstants.Data.waterEnabled = WorldCreator.Properties.Scene.WaterEnabled ? 1 : 0;
            computeShaderConstants.Data.waterClarity = WorldCreator.Properties.Scene.WaterClarity;
            // With foam off, the minimum drops to float.MinValue while the maximum keeps its
            // configured value.
            computeShaderConstants.Data.waterFoamMin = WorldCreator.Properties.Scene.WaterFoam ? WorldCreator.Properties.Scene.WaterFoamRange.Min : float.MinValue;
            computeShaderConstants.Data.waterFoamMax = WorldCreator.Properties.Scene.WaterFoamRange.Max;


            // The two color slots change meaning: in FastRender they carry background and grid
            // colors, otherwise water and ground plate colors.
            if (FastRender)
            {
                computeShaderConstants.Data.backgroundColor = WorldCreator.Properties.Scene.BackgroundColor.ToVector4().ToStoreVector4();
                computeShaderConstants.Data.gridColor = WorldCreator.Properties.Scene.GridColor.ToVector4().ToStoreVector4();
            }
            else
            {
                computeShaderConstants.Data.backgroundColor = WorldCreator.Properties.Scene.WaterColor.ToVector4().ToStoreVector4();
                computeShaderConstants.Data.gridColor = WorldCreator.Properties.Scene.GroundPlateColor.ToVector4().ToStoreVector4();
            }

            computeShaderConstants.Data.atmosphereScale = WorldCreator.Properties.Scene.AtmosphereScale;
            computeShaderConstants.Data.atmosphereStrength = WorldCreator.Properties.Scene.AtmosphereStrength;
            computeShaderConstants.Data.soilHeight = WorldCreator.Properties.Scene.SoilHeight;
            // -1 marks the ground plate as off.
            computeShaderConstants.Data.groundPlateOffset = WorldCreator.Properties.Scene.GroundPlate ? WorldCreator.Properties.Scene.GroundPlateOffset : -1;
            computeShaderConstants.Data.soilColor = WorldCreator.Properties.Scene.SoilColor.ToVector4().ToStoreVector4();
            computeShaderConstants.Data.atmosphereHeight = WorldCreator.Properties.Scene.AtmosphereHeight;
            computeShaderConstants.Data.clampAtmosphereColor = WorldCreator.Properties.Scene.ClampAtmosphereColor ? 1 : 0;
            // The remainder stays below 0xFFFFFF (16777215); for example, frame 16777216 gives 1.
            computeShaderConstants.Data.frameIndex = (uint)(WorldCreator.FrameIndex % 0xFFFFFF);
            computeShaderConstants.Data.displacement = WorldCreator.Properties.Scene.GetDisplacementValue() * 0.01f;
            // With topography shown, displacement is 0, which also turns specialization constant 0
            // off.
            if (WorldCreator.User.ShowTopo) computeShaderConstants.Data.displacement = 0;
            computeShaderConstants.Data.maxLightBounces = (uint)WorldCreator.Properties.Scene.MaxLightBounces;
            // Any setting of 2 or more is replaced by 100000; smaller values pass through
            // unchanged.
            computeShaderConstants.Data.dispMaxDistance = WorldCreator.Properties.Scene.MaxDisplacementDistance >= 2 ? 100000 : WorldCreator.Properties.Scene.MaxDisplacementDistance;
            computeShaderConstants.Data.maxDisplacementBounces = (uint)WorldCreator.Properties.Scene.MaxDisplacementBounces;
            computeShaderConstants.Data.textureDispBlend = WorldCreator.Properties.Scene.TextureDisplacementBlending;
            computeShaderConstants.Data.mipBias = WorldCreator.Properties.Scene.MipBias;
            // Inverts quality, so a quality of 0.75 uploads 0.25.
            computeShaderConstants.Data.displacementDetail = 1.0f - WorldCreator.Properties.Scene.DisplacementQuality;

            // Incremented before upload, so the first sample after a reset reaches the shader as
            // 1.
            computeShaderConstants.Data.accumulatedSamples += 1;
            computeShaderConstants.Update(commands);

            // The variant flags are read back from the constants just uploaded, so a zeroed
            // displacement, disabled water or zeroed cloud density each switch their variant off.
            bool useDisplacement = computeShaderConstants.Data.displacement > 0;
            bool useWater = computeShaderConstants.Data.waterEnabled > 0;
            bool useDebugNoise = computeShaderConstants.Data.cloudDensity > 0;
            bool flipped = FastRender;

            bool bloom = false;

            // Specialization constant 4 is on if any active texture property has HeightBlending;
            // the search stops at the first match.
            foreach (var (tex, _) in WorldCreator.Properties.BiomeSettings.GetActiveTextureProperties(null))
            {
                if (tex.Settings.HeightBlending)
                {
                    bloom = true;
                    break;
                }
            }

            // Rebuilds only when at least one of the five constants differs from the variant
            // currently set, so unchanged settings skip the rebuild.
            if (computePipeline.SpecializationConstants[0].Data != (useDisplacement ? 1u : 0u) || computePipeline.SpecializationConstants[1].Data != (useWater ? 1u : 0u)
                || computePipeline.SpecializationConstants[2].Data != (useDebugNoise ? 1u : 0u) || computePipeline.SpecializationConstants[3].Data != (flipped ? 1u : 0u) || computePipeline.SpecializationConstants[4].Data != (bloom ? 1u : 0u))
            {
                computePipeline.SpecializationConstants[0].Data = useDisplacement ? 1u : 0u;
                computePipeline.SpecializationConstants[1].Data = useWater ? 1u : 0u;
                computePipeline.SpecializationConstants[2].Data = useDebugNoise ? 1u : 0u;
                computePipeline.SpecializationConstants[3].Data = flipped ? 1u : 0u;
                computePipeline.SpecializationConstants[4].Data = bloom ? 1u : 0u;
                computePipeline.Rebuild();
            }

            commands.SetPipeline(computePipeline);
            commands.SetComputeResourceSet(0, resourceSet);
            commands.SetComputeResourceSet(1, sceneFilter);
            // Rounds up so the groups cover every pixel: at 1920 x 1080 this gives 60 x 34 groups,
            // i.e. 1088 rows of threads for 1080 rows of pixels.
            commands.Dispatch(
                (uint)Math.Ceiling((float)outputBuffer.Width / computePipeline.Description.ThreadGroupSizeX),
                (uint)Math.Ceiling((float)outputBuffer.Height / computePipeline.Description.ThreadGroupSizeY), 1);

            // Makes each pass's compute writes visible to the next compute pass, which reads and
            // writes the same images.
            commands.Barrier(
                VkAccessFlags.ShaderWrite,
                VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite,
                VkPipelineStageFlags.ComputeShader,
                VkPipelineStageFlags.ComputeShader);
        }

        // Read once after the loop; bloom and the compose pass both receive this same count.
        uint samples = computeShaderConstants.Data.accumulatedSamples;
        Texture source = null;
        // With bloom on, the compose pass reads the bloom result; otherwise bloomRenderer is
        // disposed and outputBuffer is read directly.
        if (WorldCreator.Properties.Scene.Bloom)
        {
            bloomRenderer.Update(commands, outputBuffer, samples);
            source = bloomRenderer.Result;
        }
        else
        {
            bloomRenderer.Dispose();
            source = outputBuffer;
        }


        bloomShaderConstants.Data.sampleCount = samples;
        bloomShaderConstants.Data.exposure = WorldCreator.Properties.Scene.Exposure;
        bloomShaderConstants.Data.saturation = WorldCreator.Properties.Scene.Saturation;
        bloomShaderConstants.Data.contrast = WorldCreator.Properties.Scene.Contrast;
        bloomShaderConstants.Data.brightness = WorldCreator.Properties.Scene.Brightness;
        bloomShaderConstants.Data.vignette = WorldCreator.Properties.Scene.Vignette;
        bloomShaderConstants.Data.bloomEnabled = WorldCreator.Properties.Scene.Bloom ? 1 : 0;
        bloomShaderConstants.Data.projection = WorldCreator.SceneView.Camera.Projection;
        bloomShaderConstants.Data.view = WorldCreator.SceneView.Camera.View;
        bloomShaderConstants.Data.srgbMode = WorldCreator.Renderer.Srgb;
        bloomShaderConstants.Data.cameraPosition = WorldCreator.SceneView.Camera.Position;
        bloomShaderConstants.Update(commands);

        // Recreated every call because source may switch between bloomRenderer.Result and
        // outputBuffer from one frame to the next.
        modifierSet?.Dispose();
        modifierSet = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
            finalPipeline.Description.ResourceLayouts[0],
            bloomShaderConstants.DeviceBuffer,
            source,
            graphics.PointSampler));

        // Switches from compute to drawing into the main render target over its whole viewport.
        commands.SetFramebuffer(renderer.MainRenderTarget);
        commands.SetPipeline(finalPipeline);
        commands.SetFullViewport(0);
        commands.SetGraphicsResourceSet(0, modifierSet);
        // Draws three vertices, i.e. one triangle, with no vertex or index buffer set in this
        // method.
        commands.Draw(3);
    }

    public void Dispose()
    {
        computePipeline.Dispose();
        trace.Dispose();
        finalPipeline.Dispose();
        screenQuad.Dispose();
    }

    /// <summary>
    /// Data of the constantsF buffer. Its two 64-byte matrices take 128 bytes, cameraPosition (12
    /// bytes) and sampleCount (4) fill the next 16, and seven 4-byte scalars follow, 172 bytes in
    /// all.
    /// </summary>
    private struct ComposeConstants
    {
        public Matrix4x4 projection;
        public Matrix4x4 view;
        public Vector3 cameraPosition;
        public uint sampleCount;
        public float exposure;
        public float vignette;
        public float saturation;
        public float contrast;
        public float brightness;
        /// <summary>
        /// Holds 1 or 0 from Scene.Bloom.
        /// </summary>
        public float bloomEnabled;
        /// <summary>
        /// Copied from Renderer.Srgb each Render.
        /// </summary>
        public int srgbMode;
    }

    /// <summary>
    /// Data of the compute pass's constants binding; Render rewrites it for every sample before
    /// Update uploads it.
    /// </summary>
    private struct TraceConstants
    {
        public Matrix4x4 inverseViewProjection;
        public StoreVector4<float> backgroundColor;
        public StoreVector4<float> gridColor;
        public StoreVector4<float> soilColor;
        /// <summary>
        /// Written only by Resize, from the framebuffer size.
        /// </summary>
        public StoreVector2<uint> resolution;
        public uint accumulatedSamples;
        public float sunStrength;
        public float skyStrength;
        public float sunSize;
        public float shadowSoftness;
        public float traceExposure;
        public float lensAperture;
        public float fovScale;
        public float focalDistanceNormalized;
        public float reservedScalar;
        public float cloudScatter;
        public float pixelThreshold;
        public float cloudQuality;
        public float cloudCoverage;
        public float cloudDensity;
        public float cloudScale;
        public float cloudDetailScale;
        public float cloudHeight;
        public float cloudHeightOffset;
        public float cloudOffsetX;
        public float cloudOffsetZ;
        public float cloudBorder;
        public float cloudAtmosphere;
        public float cloudAtmosphereHeight;
        public float cloudSkylightFactor;
        public float cloudWeatherScale;
        /// <summary>
        /// Booleans such as this one and clampAtmosphereColor are stored as 1 or 0 in float fields.
        /// </summary>
        public float waterEnabled;
        public float waterHeight;
        public float waterOffset;
        public float waterClarity;
        public float waterFoamMin;
        public float waterFoamMax;
        public float atmosphereStrength;
        public float atmosphereScale;
        public float atmosphereHeight;
        public float clampAtmosphereColor;
        public float groundPlateOffset;
        public float soilHeight;
        public uint frameIndex;
        public float displacement;
        public uint maxLightBounces;
        public float dispMaxDistance;
        public uint maxDisplacementBounces;
        public float textureDispBlend;
        public float mipBias;
        public float displacementDetail;
    }
}
