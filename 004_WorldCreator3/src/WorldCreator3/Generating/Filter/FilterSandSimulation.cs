/*
 * Runs a GPU sand simulation over the generator's heightmap as a chain of compute passes.
 * Initialize loads 64 perlin noise textures, a wind noise texture and precompiled SPIR-V for six
 * stages, plus a separate finalize pipeline. Begin turns the slider values into one shared
 * constant buffer and rebuilds the resource sets only when the generator hands back different
 * textures. Process records into the generator's command list: init, wind and shadow; then, for
 * each iteration, erosion and optional sand movement with wind and shadow refreshed; then
 * ping-pong smoothing and a finalize pass. Process depends on the resource sets made in Begin, so
 * Begin must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dispatch;
using Pipelines;
using Tuning;
using Veldrid;
using Vulkan;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Simulation, false, false)]
internal class FilterSandSimulation : FilterBase
{

    /// <summary>
    /// Root for the noise PNGs, the compiled .bytes files and the HLSL sources; file names are
    /// appended directly, so it must keep its trailing slash.
    /// </summary>
    private readonly string shaderFolder = "../Shaders/Filter/SandSimulation/";

    /// <summary>
    /// Floored to an int in Begin and sent both to the simulation constants and to the finalize
    /// pass.
    /// </summary>
    [RangeSliderControl(0, 1000, false, nameof(SandHeightStart), PropertyChangedType.FilterChanged)]
    public float SandHeightStart { get; set; }

    /// <summary>
    /// Float slider, but Process truncates it to an int loop count; values below 1 skip the
    /// simulation loop entirely.
    /// </summary>
    [RangeSliderControl(0, 2500, false, nameof(Iterations), PropertyChangedType.FilterChanged)]
    public float Iterations { get; set; }

    /// <summary>
    /// Number of smoothing passes; its parity decides which sand texture the last pass wrote, which
    /// Process handles with a final copy.
    /// </summary>
    [RangeSliderControl(0, 20, false, nameof(Smoothsteps), PropertyChangedType.FilterChanged)]
    public int Smoothsteps { get; set; }

    [RangeSliderControl(0, 1, false, nameof(SmoothstepStrength), PropertyChangedType.FilterChanged)]
    public float SmoothstepStrength { get; set; }

    /// <summary>
    /// Sent to the shaders in degrees as a float, without conversion to radians.
    /// </summary>
    [RangeSliderControl(-180, 180, false, nameof(WindAngle), PropertyChangedType.FilterChanged)]
    public int WindAngle { get; set; }

    [RangeSliderControl(0, 2, false, nameof(WindScale), PropertyChangedType.FilterChanged)]
    public float WindScale { get; set; }

    [RangeSliderControl(0, 180, false, nameof(WindRandom), PropertyChangedType.FilterChanged)]
    public int WindRandom { get; set; }

    [RangeSliderControl(0, 10, false, nameof(WindTurbulence), PropertyChangedType.FilterChanged)]
    public float WindTurbulence { get; set; }

    [RangeSliderControl(0, 10, false, nameof(WindRandomSpeed), PropertyChangedType.FilterChanged)]
    public float WindRandomSpeed { get; set; }

    /// <summary>
    /// Converted to a scaled tangent in Begin and clamped just under 90 degrees first.
    /// </summary>
    [RangeSliderControl(0, 90, false, nameof(ShadowAngle), PropertyChangedType.FilterChanged)]
    public int ShadowAngle { get; set; }

    [RangeSliderControl(0, 85, false, nameof(SlopeAngle), PropertyChangedType.FilterChanged)]
    public int SlopeAngle { get; set; }

    /// <summary>
    /// Zero disables the sand movement pass and the wind and shadow refresh that follow it;
    /// otherwise it is scaled up on small grids in Begin.
    /// </summary>
    [RangeSliderControl(0, 25, false, nameof(SandChange), PropertyChangedType.FilterChanged)]
    public int SandChange { get; set; }

    [RangeSliderControl(0, 2, false, nameof(HeightScale), PropertyChangedType.FilterChanged)]
    public float HeightScale { get; set; }

    /// <summary>
    /// Divided by 10000 in Begin, and currScale divides by that result, so it inversely scales
    /// every angle tangent.
    /// </summary>
    [RangeSliderControl(0, 1, false, nameof(GrainScale), PropertyChangedType.FilterChanged)]
    public float GrainScale { get; set; }

    [RangeSliderControl(0, 5, false, nameof(ErosionSteps), PropertyChangedType.FilterChanged)]
    public int ErosionSteps { get; set; }

    [RangeSliderControl(0, 85, false, nameof(ErosionAngle), PropertyChangedType.FilterChanged)]
    public int ErosionAngle { get; set; }

    /// <summary>
    /// CPU copy of the uniform bound as TexSettings in every stage; field order and types are what
    /// the shaders see, so reordering fields changes what they read.
    /// </summary>
    public struct ConstantData
    {
        public float GeneralStrength;
        /// <summary>
        /// Reset to 0 at the start of each Process and advanced once per iteration.
        /// </summary>
        public float WindTime;
        public float WindAngleValue;
        public float WindScaleValue;
        public float WindTurbulenceValue;
        public float WindRandomValue;
        public float SmoothstepStrengthValue;
        public float GrainScaleValue;
        public float HeightScaleValue;
        public int SandHeightStartValue;
        public int SlopeTangent;
        public int ErosionTangent;
        public int ShadowTangent;
        public int SandChangeValue;
        /// <summary>
        /// Index into the 64-entry noise array, drawn afresh each iteration.
        /// </summary>
        public uint NoiseIndex;
        public uint ErosionStepsValue;
        /// <summary>
        /// The generator's StepSize, the width and height of every texture this filter requests.
        /// </summary>
        public uint StepSizeValue;
        /// <summary>
        /// Set to the loop iteration number in Process, not to the generator's StepIndex.
        /// </summary>
        public uint StepIndexValue;
    }

    /// <summary>
    /// One buffer shared by all six pipelines; each Update in Process records the field values
    /// current at that call, so fields must be set before it.
    /// </summary>
    private ManagedConstantBuffer<ConstantData> dataBuffer;

    /// <summary>
    /// Each pipeline binds the generator's shared layout at set 0 and its own layout at set 1,
    /// matching SetComputeResourceSet(0/1) in Process.
    /// </summary>
    private ManagedComputePipeline initPipeline;
    private ManagedComputePipeline updateWindPipeline;
    private ManagedComputePipeline updateShadowPipeline;
    private ManagedComputePipeline smoothPipeline;
    private ManagedComputePipeline erosionPipeline;
    private ManagedComputePipeline simulatePipeline;

    // Finalize vars
    private struct FinalizeData
    {
        public float FinalizeSandHeight;
        public float FinalizeGrainScale;
    }
    /// <summary>
    /// Built with a single read-only TexSand input, which Begin binds to sandResultTexture.
    /// </summary>
    private BufferedPipeline<FinalizeData> finalizePipeline;

    /// <summary>
    /// Ping-pong pair: passes read one and write the other, and the copies in Process keep both
    /// holding the same heights between passes.
    /// </summary>
    private Texture sandTexture;
    private Texture sandResultTexture;
    /// <summary>
    /// Two float channels per texel, written by the wind stage.
    /// </summary>
    private Texture windResultTexture;
    private Texture shadowResultTexture;
    private Texture noiseTexture;
    /// <summary>
    /// Bound read-write to both the simulate and erosion stages.
    /// </summary>
    private Texture countTexture;
    /// <summary>
    /// All 64 perlin textures, bound as one array whose length must equal the count of 64 in the
    /// simulate and erosion layouts.
    /// </summary>
    private TextureArray noiseTextures;


    /// <summary>
    /// Created in Begin when a texture changed; each lists its resources in the same order as its
    /// layout description.
    /// </summary>
    private ResourceSet resourceSetInit;
    private ResourceSet resourceSetWind;
    private ResourceSet resourceSetErosion;
    private ResourceSet resourceSetShadow;
    /// <summary>
    /// Smooth0 reads sandResultTexture and writes sandTexture; Smooth1 does the reverse, so
    /// alternating them ping-pongs the smoothing.
    /// </summary>
    private ResourceSet resourceSetSmooth0;
    private ResourceSet resourceSetSmooth1;
    private ResourceSet resourceSetSimulate;

    /// <summary>
    /// Used only by the wind stage; it repeats on U and V and clamps on W, and it is the one
    /// resource Dispose releases.
    /// </summary>
    private Sampler wrapSampler;

    public override void Initialize()
    {
        var gd = WorldCreator.Renderer.Graphics;
        var data = WorldCreator.Generator.GeneratorData;

        // Trilinear filtering, anisotropy up to 16 and an unbounded LOD range; the repeat modes
        // let noise lookups outside 0..1 wrap around.
        wrapSampler = gd.ResourceFactory.CreateSampler(new(SamplerAddressMode.Repeat, SamplerAddressMode.Repeat, SamplerAddressMode.Clamp, SamplerFilter.MinLinearMagLinearMipLinear, null, 16, 0, int.MaxValue, 0, SamplerBorderColor.OpaqueBlack));

        // Load Textures
        noiseTextures = new(64, WorldCreator.Renderer.WhiteTexture);

        // Loads perlin_0 to perlin_63; the count must stay 64 to match the noise array length in
        // the layouts.
        for (int i = 0; i < 64; i++)
            noiseTextures.Textures.Add(WorldCreator.ContentManager.GetTexture(new($"{shaderFolder}Textures/perlin/perlin_{i}.png", true, null), true, true, PropertyChangedType.Nothing).GetTexture());

        // Single noise image read by the wind stage through wrapSampler.
        noiseTexture = WorldCreator.ContentManager.GetTexture(new(shaderFolder + "Textures/noise.png", true, null), false, true, PropertyChangedType.TextureSettingsChanged).GetTexture();



        // Create Pipeline
        var resourceLayoutsInit = new ResourceLayoutElementDescription[] {
            new ResourceLayoutElementDescription("TexSettings", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSand", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexResultSand", ResourceKind.TextureReadWrite, ShaderStages.Compute),
        };

        var resourceLayoutsUpdateWind = new ResourceLayoutElementDescription[] {
            new ResourceLayoutElementDescription("TexSettings", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexWind", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexShadow", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexNoise", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSampler", ResourceKind.Sampler, ShaderStages.Compute),
        };

        // Shadow reads sand heights and wind and writes only the shadow texture, so wind must be
        // updated before it.
        var resourceLayoutsUpdateShadow = new ResourceLayoutElementDescription[] {
            new ResourceLayoutElementDescription("TexSettings", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSand", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexWind", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexShadow", ResourceKind.TextureReadWrite, ShaderStages.Compute),
        };

        var resourceLayoutsSmooth = new ResourceLayoutElementDescription[] {
            new ResourceLayoutElementDescription("TexSettings", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSand", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSandResult", ResourceKind.TextureReadWrite, ShaderStages.Compute),
        };

        // The simulate stage reads sand, shadow, wind and noise, and writes new heights and counts
        // to separate textures.
        var resourceLayoutsSimulate = new ResourceLayoutElementDescription[] {
            new ResourceLayoutElementDescription("TexSettings", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSand", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexShadow", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexWind", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexNoise", ResourceKind.TextureReadOnly, ShaderStages.Compute, 64),
            new ResourceLayoutElementDescription("TexSandResult", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexCount", ResourceKind.TextureReadWrite, ShaderStages.Compute),
        };

        var resourceLayoutsErosion = new ResourceLayoutElementDescription[] {
            new ResourceLayoutElementDescription("TexSettings", ResourceKind.UniformBuffer, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexSand", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexNoise", ResourceKind.TextureReadOnly, ShaderStages.Compute, 64),
            new ResourceLayoutElementDescription("TexResultHeight", ResourceKind.TextureReadWrite, ShaderStages.Compute),
            new ResourceLayoutElementDescription("TexCount", ResourceKind.TextureReadWrite, ShaderStages.Compute),
        };

        initPipeline = new();
        updateWindPipeline = new();
        updateShadowPipeline = new();
        smoothPipeline = new();
        simulatePipeline = new();
        erosionPipeline = new();

        // The finalize pipeline builds its own layout from the single input given here instead of
        // the manual path used for the other six.
        finalizePipeline = new("HeightFinalizeSand");
        finalizePipeline.BuildPipeline(new ResourceLayoutElementDescription[]
        {
            new ResourceLayoutElementDescription("TexSand", ResourceKind.TextureReadOnly, ShaderStages.Compute)
        });

        // Set 0 reuses the generator's shared layout; set 1 is created from this filter's
        // description.
        initPipeline.Description.ResourceLayouts = new[] { data.ResourceLayout, gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayoutsInit)) };
        updateWindPipeline.Description.ResourceLayouts = new[] { data.ResourceLayout, gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayoutsUpdateWind)) };
        updateShadowPipeline.Description.ResourceLayouts = new[] { data.ResourceLayout, gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayoutsUpdateShadow)) };
        smoothPipeline.Description.ResourceLayouts = new[] { data.ResourceLayout, gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayoutsSmooth)) };
        simulatePipeline.Description.ResourceLayouts = new[] { data.ResourceLayout, gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayoutsSimulate)) };
        erosionPipeline.Description.ResourceLayouts = new[] { data.ResourceLayout, gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayoutsErosion)) };

        // Create Buffers
        dataBuffer = new();
        // First Update is made with no command list, before Begin binds dataBuffer.DeviceBuffer
        // into every resource set.
        dataBuffer.Update(null);

        // Reads the SPIR-V that CompileAndSaveShaders writes, found under the same folder and name
        // with .hlsl.bytes appended.
        ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "init.hlsl.bytes"), initPipeline);
        ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "updateWind.hlsl.bytes"), updateWindPipeline);
        ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "updateShadow.hlsl.bytes"), updateShadowPipeline);
        ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "smooth.hlsl.bytes"), smoothPipeline);
        ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "simulate.hlsl.bytes"), simulatePipeline);
        ManagedShader.FromByteCodeFile(ResourceHelper.GetBytesFromResource(shaderFolder + "erosion.hlsl.bytes"), erosionPipeline);
    }

    /// <summary>
    /// Requests a StepSize by StepSize texture and replaces dest only when a different instance
    /// comes back. It only ever sets changed to true, so any one change across a series of calls
    /// triggers the rebuild.
    /// </summary>
    private void AssignTexture(ref Texture dest, PixelFormat format, GeneratorData data, ref bool changed)
    {
        Texture temp = data.RequestTexture((uint)data.StepSize, (uint)data.StepSize, format);
        if (dest != temp)
        {
            changed = true;
            dest = temp;
        }
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);



        // Per-texel scale applied to angle tangents: GrainScale 0.5 gives 0.00005, 3 / 0.00005 =
        // 60000, and over StepSize 1024 that is about 58.6.
        float currScale = 3.0f / (this.GrainScale / 10000f) / data.StepSize;
        // Boosts per-iteration sand change on small grids: StepSize 512 gives 2, while 2048 gives
        // 0.5, which is raised to 1.
        float countMultiplier = FloatExtensions.Max(1024f / data.StepSize, 1f);
        // Both values are percentages, so GeneralStrength 50 at a level step of 100 gives 0.5.
        dataBuffer.Data.GeneralStrength = (this.GeneralStrength / 100f) * (LevelStep[data.StepIndex] / 100f);
        dataBuffer.Data.WindAngleValue = this.WindAngle;
        dataBuffer.Data.WindRandomValue = this.WindRandom;
        dataBuffer.Data.WindTurbulenceValue = this.WindTurbulence;
        dataBuffer.Data.WindScaleValue = this.WindScale;
        dataBuffer.Data.ErosionStepsValue = (uint)ErosionSteps;
        dataBuffer.Data.StepSizeValue = (uint)data.StepSize;
        dataBuffer.Data.SmoothstepStrengthValue = this.SmoothstepStrength;

        // Example: SandChange 10 at StepSize 512 gives 20; since the multiplier is at least 1, a
        // nonzero slider never floors to 0.
        dataBuffer.Data.SandChangeValue = FloatExtensions.FloorInt(SandChange * countMultiplier);

        dataBuffer.Data.SandHeightStartValue = FloatExtensions.FloorInt(SandHeightStart);

        // Tangent times currScale, floored: 45 degrees with currScale 58.6 gives tan 1 and a value
        // of 58.
        dataBuffer.Data.SlopeTangent = FloatExtensions.FloorInt(MathF.Tan(FloatExtensions.DegreesToRadians(this.SlopeAngle)) * currScale);
        dataBuffer.Data.ErosionTangent = FloatExtensions.FloorInt(MathF.Tan(FloatExtensions.DegreesToRadians(this.ErosionAngle)) * currScale);
        dataBuffer.Data.HeightScaleValue = this.HeightScale;
        // Clamped below 90 degrees because the tangent of 90 degrees is not finite.
        dataBuffer.Data.ShadowTangent = FloatExtensions.FloorInt(MathF.Tan(FloatExtensions.DegreesToRadians(FloatExtensions.Min(ShadowAngle, 89.99999f))) * currScale);
        dataBuffer.Data.GrainScaleValue = GrainScale / 10000f;

        finalizePipeline.DataBuffer.Data.FinalizeSandHeight = dataBuffer.Data.SandHeightStartValue;
        finalizePipeline.DataBuffer.Data.FinalizeGrainScale = dataBuffer.Data.GrainScaleValue;

        bool changed = false;

        // Order does not matter; each call only ORs into changed.
        AssignTexture(ref windResultTexture, PixelFormat.R32G32Float, data, ref changed);
        AssignTexture(ref shadowResultTexture, PixelFormat.R16Float, data, ref changed);
        AssignTexture(ref sandTexture, PixelFormat.R32Float, data, ref changed);
        AssignTexture(ref sandResultTexture, PixelFormat.R32Float, data, ref changed);
        AssignTexture(ref countTexture, PixelFormat.R32Float, data, ref changed);

        // Rebuilding only on change keeps existing sets across runs; the old sets are disposed
        // before their replacements are created.
        if (changed)
        {
            var factory = WorldCreator.Renderer.Graphics.ResourceFactory;
            resourceSetInit?.Dispose(); resourceSetWind?.Dispose(); resourceSetShadow?.Dispose(); resourceSetSmooth0?.Dispose(); resourceSetSmooth1?.Dispose(); resourceSetSimulate?.Dispose(); resourceSetErosion?.Dispose();

            resourceSetInit = factory.CreateResourceSet(new ResourceSetDescription(initPipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, sandTexture, sandResultTexture));
            // The finalize pass reads sandResultTexture, which Process leaves holding the latest
            // heights.
            finalizePipeline.UpdateResources(new BindableResource[] { sandResultTexture });

            resourceSetWind = factory.CreateResourceSet(new ResourceSetDescription(updateWindPipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, windResultTexture, shadowResultTexture, noiseTexture, wrapSampler));
            resourceSetShadow = factory.CreateResourceSet(new ResourceSetDescription(updateShadowPipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, sandTexture, windResultTexture, shadowResultTexture));

            resourceSetSmooth0 = factory.CreateResourceSet(new ResourceSetDescription(smoothPipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, sandResultTexture, sandTexture));
            resourceSetSmooth1 = factory.CreateResourceSet(new ResourceSetDescription(smoothPipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, sandTexture, sandResultTexture));
            // Resources are given in the order of resourceLayoutsSimulate; noiseTextures fills the
            // 64-element noise slot.
            resourceSetSimulate = factory.CreateResourceSet(new ResourceSetDescription(simulatePipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, sandTexture, shadowResultTexture, windResultTexture, noiseTextures, sandResultTexture, countTexture));
            // Erosion reads sandResultTexture and writes sandTexture, the reverse of the simulate
            // direction.
            resourceSetErosion = factory.CreateResourceSet(new ResourceSetDescription(erosionPipeline.Description.ResourceLayouts[1], dataBuffer.DeviceBuffer, sandResultTexture, noiseTextures, sandTexture, countTexture));
        }
    }

    /// <summary>
    /// Carries the command list and group counts so the helper passes share them by ref.
    /// </summary>
    private struct CommandContext
    {
        public CommandList Commands;
        public FilterSandSimulation Owner;
        public uint GroupsX;
        public uint GroupsY;
    }

    public override IEnumerable<float> Process()
    {
        CommandContext state = new();
        state.Owner = this;
        state.Commands = generatorData.CommandList;
        // One group per 32 pixels, rounded up: a width of 1000 gives 31.25, so 32 groups, and edge
        // pixels are still covered.
        state.GroupsX = FloatExtensions.CeilUInt(generatorData.ConstantBuffer.Data.Area.Z / 32f);
        state.GroupsY = FloatExtensions.CeilUInt(generatorData.ConstantBuffer.Data.Area.W / 32f);

        // Resetting the time, together with the fixed seed below, makes each run produce the same
        // wind and noise sequence.
        dataBuffer.Data.WindTime = 0;
        dataBuffer.Update(state.Commands);

        // Init
        state.Commands.SetPipeline(initPipeline);
        state.Commands.SetComputeResourceSet(0, generatorData.ResourceSet);
        state.Commands.SetComputeResourceSet(1, resourceSetInit);
        state.Commands.Dispatch(state.GroupsX, state.GroupsY, 1);
        // Makes the init writes visible to the compute passes that follow.
        state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);

        // Update Wind
        updateWind(ref state);
        updateShadow(ref state);

        // Yield spacing scales with grid area: StepSize 1024 gives 75, 2048 gives 18.75 and so 18,
        // and large grids bottom out at 2. Iteration 0 always yields.
        int simulateChangeInterval = (int)FloatExtensions.Max(75f / (((float)this.generatorData.StepSize * this.generatorData.StepSize) / 1024f / 1024f), 2f);
        // Fixed seed, so the noise index sequence is identical on every run.
        Random rng = new(236263);
        for (int iteration = 0; iteration < (int)this.Iterations; iteration++)
        {
            // Example: WindRandomSpeed 5 advances wind time by 5 / 600, about 0.0083, per
            // iteration.
            dataBuffer.Data.WindTime += (1 / 60f) * WindRandomSpeed * 0.1f;
            // Returns 0 to 63 for the 64 noise textures.
            dataBuffer.Data.NoiseIndex = (uint)rng.Next(noiseTextures.Textures.Count);
            dataBuffer.Data.StepIndexValue = (uint)iteration;
            dataBuffer.Update(state.Commands);

            // Erosion
            erosion(ref state);

            // Sand
            if (SandChange > 0)
            {
                state.Commands.SetPipeline(simulatePipeline);
                state.Commands.SetComputeResourceSet(0, generatorData.ResourceSet);
                state.Commands.SetComputeResourceSet(1, resourceSetSimulate);
                state.Commands.Dispatch(state.GroupsX, state.GroupsY, 1);
                // Makes the simulate writes visible, then moves the textures to transfer access
                // for the copy.
                state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
                state.Commands.Barrier(VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
                // Copies the new heights from sandResultTexture into sandTexture, so the shadow
                // pass and the next erosion see them and both textures agree.
                state.Commands.CopyTexture(sandResultTexture, sandTexture);
                state.Commands.Barrier(VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);

                // Heights have changed, so wind and shadow are recomputed before the next
                // iteration.
                updateWind(ref state);
                updateShadow(ref state);
            }

            if (iteration % simulateChangeInterval == 0)
            {
                // Hands control back to the caller partway through the loop, at the interval
                // computed above.
                yield return (0f);
            }
        }

        // Smoothing
        for (int i = 0; i < this.Smoothsteps; i++)
        {
            // Pass i reads the texture that pass i−1 wrote, via the alternating resource sets.
            state.Commands.SetPipeline(smoothPipeline);
            state.Commands.SetComputeResourceSet(0, generatorData.ResourceSet);
            state.Commands.SetComputeResourceSet(1, i % 2 == 0 ? resourceSetSmooth0 : resourceSetSmooth1);
            state.Commands.Dispatch(state.GroupsX, state.GroupsY, 1);
            state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);

            yield return (0.5f);
        }

        // After an odd count the last pass wrote sandTexture, and after an even count it wrote
        // sandResultTexture. The copy below runs from that texture into the other, so
        // sandResultTexture always ends up holding the result; with zero passes both textures are
        // already equal.
        var resultTexture = Smoothsteps % 2 == 1 ? sandResultTexture : sandTexture;
        var tempTexture = Smoothsteps % 2 == 1 ? sandTexture : sandResultTexture;
        state.Commands.Barrier(VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        state.Commands.CopyTexture(tempTexture, resultTexture);
        state.Commands.Barrier(VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);

        // Reads sandResultTexture through the set bound in Begin and writes the final result back
        // for the generator.
        finalizePipeline.Dispatch(generatorData, null);

        state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);

        // Final progress report after all passes are recorded.
        yield return (0.99f);
    }

    /// <summary>
    /// Writes the wind and shadow textures from the noise texture, sampled through wrapSampler,
    /// using the current WindTime.
    /// </summary>
    private void updateWind(ref CommandContext state)
    {
        state.Commands.SetPipeline(updateWindPipeline);
        state.Commands.SetComputeResourceSet(0, generatorData.ResourceSet);
        state.Commands.SetComputeResourceSet(1, resourceSetWind);
        state.Commands.Dispatch(state.GroupsX, state.GroupsY, 1);
        state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
    }

    /// <summary>
    /// Recomputes shadow from the current sand heights and wind; it must follow any change to
    /// sandTexture or to the wind.
    /// </summary>
    private void updateShadow(ref CommandContext state)
    {
        state.Commands.SetPipeline(updateShadowPipeline);
        state.Commands.SetComputeResourceSet(0, generatorData.ResourceSet);
        state.Commands.SetComputeResourceSet(1, resourceSetShadow);
        state.Commands.Dispatch(state.GroupsX, state.GroupsY, 1);
        state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
    }

    /// <summary>
    /// Writes eroded heights into sandTexture, then copies them into sandResultTexture so both
    /// textures agree before the simulate pass reads sandTexture.
    /// </summary>
    private void erosion(ref CommandContext state)
    {
        state.Commands.SetPipeline(erosionPipeline);
        state.Commands.SetComputeResourceSet(0, generatorData.ResourceSet);
        state.Commands.SetComputeResourceSet(1, resourceSetErosion);
        state.Commands.Dispatch(state.GroupsX, state.GroupsY, 1);
        state.Commands.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        state.Commands.Barrier(VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        state.Commands.CopyTexture(sandTexture, sandResultTexture);
        state.Commands.Barrier(VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
    }

    public override void Rebuild()
    {
    }

    public override void Dispose()
    {
        wrapSampler?.Dispose();
    }

    /// <summary>
    /// Compiles name.hlsl to compute SPIR-V, passing the name as the second argument, and writes it
    /// to name.hlsl.bytes. It creates the folder first if it does not exist.
    /// </summary>
    private void CompileAndSaveShaders(string name)
    {
        var shader = ManagedShader.FromFile(shaderFolder + $"{name}.hlsl");

        string folder = shaderFolder + $"{name}.hlsl.bytes";
        Directory.CreateDirectory(Path.GetDirectoryName(folder));
        File.WriteAllBytes(folder, shader.CompileToSpirv(ShaderStages.Compute, name));
    }
    /// <summary>
    /// Regenerates the finalize shader and all six stage files; these names must match the ones
    /// Initialize loads.
    /// </summary>
    public override void CompileAndSave()
    {
        finalizePipeline.SaveCompiledShader();

        CompileAndSaveShaders("init");
        CompileAndSaveShaders("updateWind");
        CompileAndSaveShaders("updateShadow");
        CompileAndSaveShaders("smooth");
        CompileAndSaveShaders("simulate");
        CompileAndSaveShaders("erosion");
    }
}
