/*
 * Runs a multi-resolution erosion filter on the GPU. Initialize builds two compute pipelines, a
 * buffered output pipeline and a shared constant buffer. Begin gets two RGBA float textures at the
 * current step size, rebuilds the resource sets if either texture changed, and copies the slider
 * values into the constant buffer. Process then records a flow dispatch and a blur dispatch for
 * each resolution level, coarse to fine, passing data between the two textures, and finally gives
 * the blurred texture to the output pipeline. Initialize must run before Begin, and Begin before
 * Process, because each uses objects the previous one creates.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Veldrid;
using WorldCreator3.Core;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;
using Dispatch;
using Pipelines;
using Tuning;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Erosion, false, false)]
internal class FilterErosionFlow : FilterBase
{
    /// <summary>
    /// Used both as the embedded-resource prefix when loading bytecode in Initialize and as a
    /// file-system path in CompileAndSaveShaders.
    /// </summary>
    private readonly string shaderFolder = "Generating/Filter/ErosionFlow/";

    private ManagedConstantBuffer<ErosionFlowData> dataBuffer;

    private ManagedComputePipeline flowPipeline;
    private ManagedComputePipeline blurPipeline;
    private BufferedPipeline<ErosionFlowData> finalPipeline;

    /// <summary>
    /// Both textures are requested as square RGBA32 float textures of StepSize in Begin, and the
    /// flow and blur passes swap them as input and output.
    /// </summary>
    private Texture FlowResultTexture;
    private Texture BlurResultTexture;

    /// <summary>
    /// Each set binds the constant buffer and both textures in one read/write direction, so the
    /// sets must be rebuilt whenever either texture object is replaced.
    /// </summary>
    private ResourceSet resourceSetFlow0;
    private ResourceSet resourceSetFlow1;
    private ResourceSet resourceSetBlur0;
    private ResourceSet resourceSetBlur1;

    /// <summary>
    /// Begin copies most of these settings into the constant buffer, while Process reads Overflow
    /// and StartRes directly to size the dispatches and levels.
    /// </summary>
    [RangeSliderControl(0f, 100f, false, "Iterations", PropertyChangedType.FilterChanged)]
    public int Iterations { get; set; }

    [RangeSliderControl(0f, 1f, false, "Viscosity", PropertyChangedType.FilterChanged)]
    public float Viscosity { get; set; }

    [RangeSliderControl(0f, 30f, false, "Evaporation", PropertyChangedType.FilterChanged)]
    public float Evaporation { get; set; }

    [RangeSliderControl(0f, 1f, false, "VelocityThreshold", PropertyChangedType.FilterChanged)]
    public float VelocityThreshold { get; set; }

    [RangeSliderControl(0f, 1f, false, "RainStrength", PropertyChangedType.FilterChanged)]
    public float RainStrength { get; set; }

    [RangeSliderControl(0f, 1f, false, "Smoothness", PropertyChangedType.FilterChanged)]
    public float Smoothness { get; set; }

    [RangeSliderControl(0f, 1f, false, "FlowCutoff", PropertyChangedType.FilterChanged)]
    public float FlowCutoff { get; set; }

    [RangeSliderControl(0f, 1f, false, "FlowSmoothness", PropertyChangedType.FilterChanged)]
    public float FlowSmoothness { get; set; }
    
    [RangeSliderControl(0f, 1f, false, "Sign", PropertyChangedType.FilterChanged)]
    public float Sign { get; set; }
    
    [RangeSliderControl(0f, 4f, false, "SampleSize", PropertyChangedType.FilterChanged)]
    public float SampleSize { get; set; }

    [RangeSliderControl(0f, 1f, false, "Depth", PropertyChangedType.FilterChanged)]
    public float Depth { get; set; }

    [RangeSliderControl(0f, 1f, false, "Erosion", PropertyChangedType.FilterChanged)]
    public float Erosion { get; set; }

    [RangeSliderControl(0f, 1f, false, "Sediment", PropertyChangedType.FilterChanged)]
    public float Sediment { get; set; }

    [RangeSliderControl(1f, 2f, false, "ErosionLengthFactor", PropertyChangedType.FilterChanged)]
    public float ErosionLengthFactor { get; set; }

    [RangeSliderControl(1f, 2f, false, "SedimentLengthFactor", PropertyChangedType.FilterChanged)]
    public float SedimentLengthFactor { get; set; }

    [RangeSliderControl(0f, 12f, false, "Overflow", PropertyChangedType.FilterChanged)]
    public float Overflow { get; set; }

    [RangeSliderControl(0f, 12f, false, "StartRes", PropertyChangedType.FilterChanged)]
    public float StartRes { get; set; }

    public override void Initialize()
    {
        GraphicsDevice graphicsDevice = WorldCreator.Renderer.Graphics;
        GeneratorData generatorData = WorldCreator.Generator.GeneratorData;
        // The descriptors are matched to bound resources by position. The second entry is the
        // texture the flow shader reads and the third is the one it writes.
        ResourceLayoutElementDescription[] resourceFlowElementDescriptions = new ResourceLayoutElementDescription[]
        {
            new ResourceLayoutElementDescription("dataBuffer", ResourceKind.UniformBuffer, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
            new ResourceLayoutElementDescription("inTexture", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
            new ResourceLayoutElementDescription("outTexture", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
        };

        // The read-only slot is named outTexture and comes second, so the sets built in Begin put
        // the flow result here and the blur target in the third, read-write slot.
        ResourceLayoutElementDescription[] resourceBlurElementDescriptions = new ResourceLayoutElementDescription[]
        {
            new ResourceLayoutElementDescription("dataBuffer", ResourceKind.UniformBuffer, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
            new ResourceLayoutElementDescription("outTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
            new ResourceLayoutElementDescription("inTexture", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
        };

        ResourceLayoutElementDescription[] resourceFinalElementDescriptions = new ResourceLayoutElementDescription[]
        {
            new ResourceLayoutElementDescription("texture", ResourceKind.TextureReadOnly, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
        };

        flowPipeline = new ManagedComputePipeline();
        // Set 0 is the generator's shared layout and set 1 is this filter's own. Begin builds its
        // sets from index 1, so this order must stay the same.
        flowPipeline.Description.ResourceLayouts = new ResourceLayout[]
        {
            generatorData.ResourceLayout,
            graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceFlowElementDescriptions)),
        };

        blurPipeline = new ManagedComputePipeline();
        blurPipeline.Description.ResourceLayouts = new ResourceLayout[]
        {
            generatorData.ResourceLayout,
            graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceBlurElementDescriptions)),
        };

        finalPipeline = new BufferedPipeline<ErosionFlowData>("ErosionOutputFlow");
        finalPipeline.BuildPipeline(resourceFinalElementDescriptions);

        dataBuffer = new ManagedConstantBuffer<ErosionFlowData>();
        // The buffer is updated once here before any level values exist, and Process updates it
        // again with the command list before each dispatch.
        dataBuffer.Update(null);

        _ = ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "ErosionFlow.comp"), flowPipeline);
        _ = ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "ErosionGaussian.comp"), blurPipeline);
    }

    /// <summary>
    /// On the first call dest is null, so it always differs from the requested texture and the flag
    /// is set. The flag is only ever set to true, never cleared, so one shared flag reports whether
    /// any of the calls replaced its texture.
    /// </summary>
    private void AssignTexture(ref Texture dest, PixelFormat format, GeneratorData data, ref bool changed)
    {
        Texture newTexture = data.RequestTexture((uint)data.StepSize, (uint)data.StepSize, format);
        if (dest != newTexture)
        {
            changed = true;
            dest = newTexture;
        }
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        
        bool needNewResources = false;
        AssignTexture(ref FlowResultTexture, PixelFormat.R32_G32_B32_A32_Float, data, ref needNewResources);
        AssignTexture(ref BlurResultTexture, PixelFormat.R32_G32_B32_A32_Float, data, ref needNewResources);

        // Resource sets keep references to specific textures, so old sets are disposed and all
        // four are recreated only when a texture changed. The null-conditional calls cover the
        // first run, when no sets exist yet.
        if (needNewResources)
        {
            ResourceFactory resourceFactory = WorldCreator.Renderer.Graphics.ResourceFactory;

            resourceSetFlow0?.Dispose();
            resourceSetFlow1?.Dispose();
            resourceSetBlur0?.Dispose();
            resourceSetBlur1?.Dispose();

            // Flow0 reads Blur and writes Flow. Flow1 swaps them.
            resourceSetFlow0 = resourceFactory.CreateResourceSet(new ResourceSetDescription(flowPipeline.Description.ResourceLayouts[1],
                dataBuffer.DeviceBuffer,
                BlurResultTexture,
                FlowResultTexture));

            resourceSetFlow1 = resourceFactory.CreateResourceSet(new ResourceSetDescription(flowPipeline.Description.ResourceLayouts[1],
                dataBuffer.DeviceBuffer,
                FlowResultTexture,
                BlurResultTexture));

            // Blur0 reads Flow and writes Blur. Blur1 swaps them.
            resourceSetBlur0 = resourceFactory.CreateResourceSet(new ResourceSetDescription(blurPipeline.Description.ResourceLayouts[1],
                dataBuffer.DeviceBuffer,
                FlowResultTexture,
                BlurResultTexture));

            resourceSetBlur1 = resourceFactory.CreateResourceSet(new ResourceSetDescription(blurPipeline.Description.ResourceLayouts[1],
                dataBuffer.DeviceBuffer,
                BlurResultTexture,
                FlowResultTexture));
        }

        dataBuffer.Data.Iterations2 = Iterations;
        dataBuffer.Data.Viscosity2 = Viscosity;
        dataBuffer.Data.Evaporation2 = Evaporation;
        dataBuffer.Data.VelocityThreshold2 = VelocityThreshold;
        dataBuffer.Data.RainStrength2 = RainStrength;

        dataBuffer.Data.Smoothness2 = Smoothness;
        dataBuffer.Data.FlowCutoff2 = FlowCutoff;
        dataBuffer.Data.FlowSmoothness2 = FlowSmoothness;

        // The strength is scaled both by the general strength as a percentage and by the per-step
        // level factor. For example, GeneralStrength 50 and a LevelStep entry of 1 give 0.5 × 1 ×
        // 0.01 = 0.005.
        dataBuffer.Data.Strength = (GeneralStrength / 100f) * LevelStep[data.StepIndex] * 0.01f;
        dataBuffer.Data.Depth4 = Depth;
        dataBuffer.Data.SampleSize3 = SampleSize;
        dataBuffer.Data.Sign3 = Sign;

        dataBuffer.Data.Erosion2 = Erosion;
        dataBuffer.Data.Sediment2 = Sediment;
        dataBuffer.Data.ErosionLengthFactor2 = ErosionLengthFactor;
        dataBuffer.Data.SedimentLengthFactor2 = SedimentLengthFactor;
    }

    public override IEnumerable<float> Process()
    {
        CommandList commandList = generatorData.CommandList;
        uint sizeX = FloatExtensions.CeilUInt(generatorData.ConstantBuffer.Data.Area.Z / 32f);
        uint sizeY = FloatExtensions.CeilUInt(generatorData.ConstantBuffer.Data.Area.W / 32f);

        // The cast truncates Overflow, while the flow dispatch divisor below uses the float value.
        // With Overflow 2.5 the shaders get 2 and the divisor is 27.
        dataBuffer.Data.OverflowCells = (int)Overflow;
        dataBuffer.Update(commandList);

        int res = generatorData.ConstantBuffer.Data.Area.Z;
        // The coarsest level is 2^(StartRes+5) cells, limited to the area width. The loop halves
        // the width until it is no larger than that, counting the levels. With StartRes 0 and
        // width 1024: max is 32, and the width goes 512, 256, 128, 64, 32, so there are 6 levels
        // of 32, 64, 128, 256, 512 and 1024. With width 16, max is 16 and there is a single level.
        int minres = (int)StartRes + 5;
        int start = 1 << minres;
        int max = System.Math.Min(start, res);

        int loopcount = 1;
        while (res > max)
        {
            res >>= 1;
            loopcount++;
        }

        for (int i = 0; i < loopcount; i++)
        {
            // Each level doubles the previous size and uses it for both axes, so the final level
            // is max << (loopcount - 1), which equals the width when the width is max times a
            // power of two.
            int size = max << i;
            int area = max << i;

            // The step between flow groups shrinks by twice Overflow, so more groups are
            // dispatched as Overflow grows. With Overflow 4, the divisor is 24 and a 64-cell level
            // needs ceil(64 / 24) = 3 groups per axis. At Overflow 12 the divisor is 8.
            uint flowsizeX = FloatExtensions.CeilUInt(size / (32f - Overflow * 2));
            uint flowsizeY = FloatExtensions.CeilUInt(area / (32f - Overflow * 2));

            dataBuffer.Data.SizeX = size;
            dataBuffer.Data.SizeY = area;
            dataBuffer.Data.Scale = i;
            // The buffer is updated on the command list before this level's dispatches, so they
            // see this level's SizeX, SizeY and Scale.
            dataBuffer.Update(commandList);

            commandList.SetPipeline(flowPipeline);
            commandList.SetComputeResourceSet(0, generatorData.ResourceSet);
            // Every level uses the same sets. Flow reads Blur and writes Flow, then blur reads
            // Flow and writes Blur, so each level starts from the previous level's blurred result.
            commandList.SetComputeResourceSet(1, resourceSetFlow0);
            commandList.Dispatch(flowsizeX, flowsizeY, 1);

            // Makes the flow shader's writes visible to the blur dispatch that reads them next.
            generatorData.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);

            // The blur covers the level with plain 32-cell groups and no overlap, unlike the flow
            // pass.
            sizeX = FloatExtensions.CeilUInt(size / 32f);
            sizeY = FloatExtensions.CeilUInt(area / 32f);

            commandList.SetPipeline(blurPipeline);
            commandList.SetComputeResourceSet(0, generatorData.ResourceSet);
            commandList.SetComputeResourceSet(1, resourceSetBlur0);
            commandList.Dispatch(sizeX, sizeY, 1);

            // Makes the blurred result visible to the next level's flow dispatch or to the final
            // pipeline.
            generatorData.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
        }

        // Struct assignment copies the whole data block, including the last level's SizeX, SizeY
        // and Scale, into the output pipeline's own buffer.
        finalPipeline.DataBuffer.Data = dataBuffer.Data;
        finalPipeline.UpdateResources(new BindableResource[] { BlurResultTexture });
        finalPipeline.Dispatch(generatorData, null);
        // Makes the output pipeline's writes visible to later compute work before the single
        // progress value is yielded. All dispatches are only recorded on the command list by this
        // point.
        generatorData.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
        yield return 1f;
    }

    /// <summary>
    /// The flow and blur pipelines are rebuilt in place, and the output pipeline reloads through
    /// its own wrapper.
    /// </summary>
    public override void Rebuild()
    {
        flowPipeline.Rebuild();
        blurPipeline.Rebuild();
        finalPipeline.Reload();
    }

    public override void Dispose()
    {
        flowPipeline.Dispose();
        blurPipeline.Dispose();
        finalPipeline.ReleaseResources();
    }

    /// <summary>
    /// Compiles the shader source from shaderFolder to SPIR-V and writes it to an out subfolder as
    /// name.comp.spv, creating the folder if needed.
    /// </summary>
    private void CompileAndSaveShaders(string name)
    {
        ManagedShader shader = ManagedShader.FromFile(shaderFolder + name + ".comp");
        string filepath = shaderFolder + "out/" + name + ".comp.spv";
        Directory.CreateDirectory(Path.GetDirectoryName(filepath));
        File.WriteAllBytes(filepath, shader.CompileToSpirv(ShaderStages.Compute, name));
    }

    public override void CompileAndSave()
    {
        CompileAndSaveShaders("ErosionFlow");
        CompileAndSaveShaders("ErosionGaussian");
        finalPipeline.SaveCompiledShader();
    }

    /// <summary>
    /// Uploaded as a uniform buffer, so the field order is the layout the shaders read and must
    /// match it. Its 20 four-byte fields make 80 bytes.
    /// </summary>
    private struct ErosionFlowData
    {
        public float Strength;
        public int Iterations2;
        public float Viscosity2;
        public float Evaporation2;
        public float VelocityThreshold2;
        public float RainStrength2;
        public float Smoothness2;
        public float FlowCutoff2;
        public float FlowSmoothness2;
        public float Sign3;
        public float SampleSize3;
        public float Depth4;
        public float Erosion2;
        public float Sediment2;
        public float ErosionLengthFactor2;
        public float SedimentLengthFactor2;
        public int Scale;
        public int SizeX;
        public int SizeY;
        public int OverflowCells;
    }
}
