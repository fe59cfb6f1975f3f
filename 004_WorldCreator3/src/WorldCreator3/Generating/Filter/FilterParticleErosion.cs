/*
 * Erodes the terrain height texture on the GPU by simulating rain particles. Begin must run before
 * Process: it builds the compute pipelines once, sizes the index textures, the optional rain map
 * and the particle buffer, and rebuilds the shared resource set only when one of these changed. It
 * also works out the drop count from the step size, the per-level rain percentage and
 * RainStrength, and copies every setting into the constant buffer. ProcessGPU then runs up to
 * MaxLength iterations of clear, spawn (first iteration only) and simulate passes, yielding
 * progress on the way, and ends with the finalize pass.
 */
using System;
using System.IO;
using System.Numerics;
using System.Collections.Generic;
using Newtonsoft.Json;
using Veldrid;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Render;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using WorldCreator3.Settings.EqualityChecks;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Core.Types;
using Equ;
using WorldCreator3.Core;
using Pipelines;
using Dispatch;
using Tuning;
using Controls.Sections;
using Controls.Presets;
using SettingsControls;
using Converters;

namespace WorldCreator3.Generating.Filter
{
    /// <summary>
    /// Filter metadata that places this class in the erosion category.
    /// </summary>
    [Filter(FilterCategory.Erosion, ignoreLevel: false, applyBiome: false)]
    class FilterParticleErosion : FilterBase
    {
        /// <summary>
        /// The three compute passes share one resource layout description and are created lazily in
        /// InitSim.
        /// </summary>
        private ManagedComputePipeline erosionPipelineSpawn;
        private ManagedComputePipeline erosionPipelineSimulate;
        private ManagedComputePipeline erosionPipelineClear;
        /// <summary>
        /// Filled from the settings in Begin; ProcessGPU then rewrites Seed and CurrentStep and
        /// uploads it again on every iteration.
        /// </summary>
        private ManagedConstantBuffer<ErosionParams> dataBuffer;
        /// <summary>
        /// Only grows in Begin, to at least totalDrops elements and never fewer than 1024, so it is
        /// reused across steps with fewer drops.
        /// </summary>
        private ManagedDataBuffer<ParticleData> particleBuffer;
        /// <summary>
        /// Bound as set 1 by all three passes; recreated only when a bound texture or the particle
        /// buffer changed.
        /// </summary>
        private ResourceSet resourceSetParticles;

        /// <summary>
        /// After each simulate pass, indexTexture1 is copied into indexTexture0, so the output of
        /// one iteration becomes the input of the next.
        /// </summary>
        private Texture indexTexture0;
        private Texture indexTexture1;

        /// <summary>
        /// Recreated and reloaded whenever RainMap refers to a different object than the one last
        /// loaded.
        /// </summary>
        private DistributionSettings rainMapDistributionSettings;
        private FilterDistributionPipeline rainMapDistributionPipeline;
        private Texture rainMap;

        /// <summary>
        /// Dispatched once, after the simulation loop, with a strength taken from the level and
        /// general strength.
        /// </summary>
        private BufferedPipeline<FinalizeParams> finalizePipeline;

        [SeparatorControl("Seed", PropertyChangedType.FilterChanged)]
        public uint Seed { get; set; }

        [RangeSliderControl(0f, 1f, false, "RainStrength", PropertyChangedType.FilterChanged)]
        public float RainStrength { get; set; }

        /// <summary>
        /// One rain percentage per step index (15 by default, all 100). Replace makes
        /// deserialization swap in the stored list rather than append to the defaults.
        /// </summary>
        [ToggleControl("RainLevels", PropertyChangedType.FilterChanged)]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<float> RainLevels { get; set; } = [.. Enumerable.Repeat(100f, 15)];

        [MemberNameControl("UseRainMap", PropertyChangedType.FilterChanged)]
        public bool UseRainMap { get; set; }

        /// <summary>
        /// Used by Begin only while UseRainMap is true.
        /// </summary>
        [UISkipInside]
        [EqualityCheck("UseRainMap", true)]
        [JsonConverter(typeof(DistributionPropertyConverter))]
        [Distribution2.DistributionAttribute("RainMap", PropertyChangedType.FilterChanged)]
        public DistributionProperty RainMap { get; set; }

        [RangeSliderControl(0f, 1f, false, "SedimentLoss", PropertyChangedType.FilterChanged)]
        public float SedimentLoss { get; set; }
        [MemberNameControl("Smooth", PropertyChangedType.FilterChanged)]
        public bool Smooth { get; set; }
        [RangeSliderControl(0, 1, false, "Accelleration", PropertyChangedType.FilterChanged)]
        public float Accelleration { get; set; }
        [RangeSliderControl(0.25f, 5f, false, "Density", PropertyChangedType.FilterChanged)]
        public float Density { get; set; }
        [RangeSliderControl(0, 1, false, "Friction", PropertyChangedType.FilterChanged)]
        public float Friction { get; set; }
        [RangeSliderControl(0f, 512f, false, "ErosionStrength", PropertyChangedType.FilterChanged)]
        public float ErosionStrength { get; set; }
        [RangeSliderControl(0, 4, false, "InitialWater", PropertyChangedType.FilterChanged)]
        public float InitialWater { get; set; }
        [RangeSliderControl(0, 512, false, "MaxLength", PropertyChangedType.FilterChanged)]
        public float MaxLength { get; set; }
        [RangeSliderControl(0, 1, false, "TransportRate", PropertyChangedType.FilterChanged)]
        public float TransportRate { get; set; }
        [RangeSliderControl(0, 4, false, "ErosionMultiplier", PropertyChangedType.FilterChanged)]
        public float ErosionMultiplier { get; set; }
        [RangeSliderControl(0, 4, false, "DepositionMultiplier", PropertyChangedType.FilterChanged)]
        public float DepositionMultiplier { get; set; }
        [RangeSliderControl(0, 1, false, "Evaporation", PropertyChangedType.FilterChanged)]
        public float Evaporation { get; set; }
        [RangeSliderControl(0, 1, false, "WaterEliminationThreshold", PropertyChangedType.FilterChanged)]
        public float WaterEliminationThreshold { get; set; }
        [RangeSliderControl(0, 1, false, "VelocityEliminationThreshold", PropertyChangedType.FilterChanged)]
        public float VelocityEliminationThreshold { get; set; }
        [RangeSliderControl(0, 2, false, "Delta", PropertyChangedType.FilterChanged)]
        public float Delta { get; set; }
        /// <summary>
        /// FlowRotation, RandomRotation and WindDir are entered in degrees and converted to radians
        /// in Begin.
        /// </summary>
        [RangeSliderControl(-180.0f, 180f, false, "FlowRotation", PropertyChangedType.FilterChanged)]
        public float FlowRotation { get; set; }
        [RangeSliderControl(0, 45, false, "RandomRotation", PropertyChangedType.FilterChanged)]
        public float RandomRotation { get; set; }

        [RangeSliderControl(-180.0f, 180f, false, "WindDir", PropertyChangedType.FilterChanged)]
        public float WindDir { get; set; }
        [RangeSliderControl(0f, 1f, false, "WindStrength", PropertyChangedType.FilterChanged)]
        public float WindStrength { get; set; }

        /// <summary>
        /// Threads per group in the particle passes: a dispatch uses ceil(totalDrops / 256) groups.
        /// </summary>
        private int GetKernelSize() => 256;

        /// <summary>
        /// Example: stepSize 512, RainLevels[level] 100 and RainStrength 0.5 give 512*512*1*0.5*8 =
        /// 1048576 drops; RainStrength 0 gives none. level must be a valid index into RainLevels.
        /// </summary>
        private int CalcTotalDrops(int stepSize, int level) => FloatExtensions.FloorInt(stepSize * stepSize * RainLevels[level] * 0.01f * RainStrength * 8.0f);

        private readonly string shaderFolder;
        private readonly string outputFolder;

        /// <summary>
        /// Creates the constant and particle buffers and builds the finalize pipeline with no extra
        /// resource elements.
        /// </summary>
        public override void Initialize()
        {
            dataBuffer = new ManagedConstantBuffer<ErosionParams>();
            dataBuffer.Update(null);
            particleBuffer = new(true);

            finalizePipeline = new BufferedPipeline<FinalizeParams>(Strings2.StringLookup.Decode2(unchecked(871583463 + 1109265106) ^ 1980789081));
            finalizePipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
        }

        /// <summary>
        /// Guards InitSim so that pipelines, layouts and shaders are built only once per instance.
        /// </summary>
        private bool initialized = false;
        private void InitSim()
        {
            if (initialized)
                return;

            // The order here must match the resource order in the ResourceSetDescription built in
            // Begin: constants, index in, index out, particles, rain texture.
            ResourceLayoutElementDescription[] description = new ResourceLayoutElementDescription[]
            {
                new ResourceLayoutElementDescription("ComputeData", ResourceKind.UniformBuffer, ShaderStages.Compute),
                new ResourceLayoutElementDescription("IndexBuffer", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                new ResourceLayoutElementDescription("IndexBufferOut", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                new ResourceLayoutElementDescription("ParticleData", ResourceKind.StructuredBufferReadWrite, ShaderStages.Compute),
                new ResourceLayoutElementDescription("RainTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute),
            };

            erosionPipelineSpawn = new ManagedComputePipeline();
            erosionPipelineSimulate = new ManagedComputePipeline();
            erosionPipelineClear = new ManagedComputePipeline();

            var graphicsDevice = WorldCreator.Renderer.Graphics;
            // Set 0 is the generator's shared layout and set 1 is this filter's layout. Each
            // pipeline gets its own layout object from the same description, and the set built
            // against the simulate layout is bound to all three.
            erosionPipelineSpawn.Description.ResourceLayouts = new ResourceLayout[]
            {
                generatorData.ResourceLayout,
                graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(description))
            };
            erosionPipelineSimulate.Description.ResourceLayouts = new ResourceLayout[]
            {
                generatorData.ResourceLayout,
                graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(description))
            };
            erosionPipelineClear.Description.ResourceLayouts = new ResourceLayout[]
            {
                generatorData.ResourceLayout,
                graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(description))
            };
            // Loads precompiled SPIR-V named after the HLSL sources that CompileAndSave compiles.
            byte[] computeBytes = ResourceHelper.GetBytesFromResource(shaderFolder + "SpawnParticle.hlsl.spv");
            ManagedShader.FromByteCodeFile(computeBytes, erosionPipelineSpawn);
            computeBytes = ResourceHelper.GetBytesFromResource(shaderFolder + "SimulateParticle.hlsl.spv");
            ManagedShader.FromByteCodeFile(computeBytes, erosionPipelineSimulate);
            computeBytes = ResourceHelper.GetBytesFromResource(shaderFolder + "ClearTexture.hlsl.spv");
            ManagedShader.FromByteCodeFile(computeBytes, erosionPipelineClear);

            initialized = true;
        }

        /// <summary>
        /// Prepares resources and constants for one generation step; ProcessGPU depends on
        /// everything set here.
        /// </summary>
        public override void Begin(GeneratorData data)
        {
            base.Begin(data);
            InitSim();

            bool forceResourceUpdate = false;
            // forceResourceUpdate is passed by reference so that texture assignment can request a
            // rebuild of the resource set.
            AssignTexture(ref indexTexture0, PixelFormat.R32_UInt, data, ref forceResourceUpdate, Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42577211));
            AssignTexture(ref indexTexture1, PixelFormat.R32_UInt, data, ref forceResourceUpdate, Strings2.StringLookup.Decode2(-1229817100 << 3 ^ -1248658420));

            if (UseRainMap)
            {
                AssignTexture(ref rainMap, PixelFormat.R32_Float, data, ref forceResourceUpdate, Strings2.StringLookup.Decode2(-983653297 ^ -983593503));

                // The comparison is by reference, so the settings reload only when RainMap is a
                // different object.
                if (rainMapDistributionSettings == null || rainMapDistributionSettings.RootDistribution != RainMap)
                {
                    rainMapDistributionSettings = new DistributionSettings();
                    rainMapDistributionSettings.RootDistribution = RainMap;
                    rainMapDistributionSettings.Load(generatorData.CommandList);
                }
            }
            else
            {
                // Turning the rain map off releases its settings and forces a rebuild, so that the
                // white texture is bound in its place.
                if (rainMap != null)
                {
                    rainMapDistributionSettings.Unload();
                    rainMapDistributionSettings = null;
                    forceResourceUpdate = true;
                    rainMap = null;
                }
            }

            // totalDrops is kept in a field because ProcessGPU needs it for dispatch sizes and
            // progress pacing.
            totalDrops = CalcTotalDrops(generatorData.StepSize, generatorData.StepIndex);

            // The buffer only grows. Example: 500 drops on a fresh filter allocate 1024 elements,
            // and later steps needing up to 1024 reuse them.
            if (particleBuffer.Data == null || particleBuffer.Data.Length < totalDrops)
            {
                particleBuffer.Data = new ParticleData[Math.Max(totalDrops, 1024)];
                particleBuffer.Update(null);
                forceResourceUpdate = true;
            }

            // Waits for queued GPU work before disposing the old set, so no recorded command still
            // refers to it.
            if (forceResourceUpdate)
            {
                var graphicsDevice = WorldCreator.Renderer.Graphics;
                WorldCreator.Renderer.FlushCommandsAndWait(data.CommandList, true);
                resourceSetParticles?.Dispose();
                // Without a rain map, the renderer's white texture fills the last binding, so the
                // set always matches the five-element layout.
                resourceSetParticles =
                graphicsDevice.ResourceFactory.CreateResourceSet(
                    new ResourceSetDescription(
                        erosionPipelineSimulate.Description.ResourceLayouts[1],
                        dataBuffer.DeviceBuffer, indexTexture0, indexTexture1, particleBuffer.DeviceBuffer,
                        rainMap ?? WorldCreator.Renderer.WhiteTexture));
            }

            dataBuffer.Data.ErosionStrength = ErosionStrength;
            dataBuffer.Data.TotalDrops = totalDrops;
            // Caps the iteration count at the step size and truncates it to int. Example:
            // MaxLength 512 with StepSize 256 gives 256 iterations.
            dataBuffer.Data.MaxLength = (int)FloatExtensions.Min(MaxLength, data.StepSize);
            dataBuffer.Data.Delta = Delta;
            dataBuffer.Data.Accelleration = Accelleration;
            dataBuffer.Data.Friction = Friction;
            dataBuffer.Data.InitialWater = InitialWater;
            dataBuffer.Data.WaterEliminationThreshold = WaterEliminationThreshold;
            dataBuffer.Data.VelocityEliminationThreshold = VelocityEliminationThreshold;
            dataBuffer.Data.TransportRate = TransportRate;
            dataBuffer.Data.ErosionMultiplier = ErosionMultiplier;
            dataBuffer.Data.DepositionMultiplier = DepositionMultiplier;
            dataBuffer.Data.Evaporation = Evaporation;
            // Booleans are passed to the shader as 0 or 1 ints.
            dataBuffer.Data.Smoothing = Smooth ? 1 : 0;
            dataBuffer.Data.SedimentLoss = SedimentLoss;
            dataBuffer.Data.WindDir = FloatExtensions.DegreesToRadians(WindDir);
            dataBuffer.Data.WindStrength = WindStrength;
            dataBuffer.Data.Density = Density;
            dataBuffer.Data.FlowRotation = FloatExtensions.DegreesToRadians(FlowRotation);
            dataBuffer.Data.RandomRotation = FloatExtensions.DegreesToRadians(RandomRotation);
            dataBuffer.Data.UseRainMap = UseRainMap ? 1 : 0;
        }

        private int totalDrops;

        /// <summary>
        /// Forwards the progress values yielded by ProcessGPU.
        /// </summary>
        public override IEnumerable<float> Process()
        {
            foreach (var p in ProcessGPU())
                yield return p;
        }

        public IEnumerable<float> ProcessGPU()
        {
            // Reads the clamped iteration count that Begin stored.
            int maxLength = dataBuffer.Data.MaxLength;

            ResourceSet resourceSet = generatorData.ResourceSet;

            var commandList = generatorData.CommandList;

            // Both working textures start from the unmodified heights in Texture0.
            commandList.CopyTexture(generatorData.Texture0, generatorData.Texture1);
            commandList.CopyTexture(generatorData.Texture0, generatorData.TextureTmp);

            // Rain map generation reports 0 progress for each of its steps before the simulation
            // starts.
            if (UseRainMap)
            {
                foreach (var x in GenerateHeatmap(rainMap, rainMapDistributionSettings, rainMapDistributionPipeline))
                    yield return 0f;
            }

            // Scales how often the terrain preview refreshes. The divisor is at least stepSize²/4.
            // Example: step 1024 with 1048576 drops gives 8388608/1048576 = 8, so loopIterations
            // is ceil(240) = 240.
            float percentFactor = (1024 * 1024 * 8.0f) / IntExtensions.Max(totalDrops, ((int)generatorData.StepSize) * ((int)generatorData.StepSize) / 4);

            int loopIterations = IntExtensions.Max(FloatExtensions.CeilInt(30.0f * percentFactor), 1);
            for (int i = 0; i < maxLength; i++)
            {
                // XORing with the iteration index gives each pass a different seed from the same
                // user Seed.
                dataBuffer.Data.Seed = ((int)Seed) ^ i;
                dataBuffer.Data.CurrentStep = i;
                // Uploads the constants through the command list, so each iteration's dispatches
                // see its own Seed and CurrentStep.
                dataBuffer.Update(generatorData.CommandList);

                commandList.SetPipeline(erosionPipelineClear);
                commandList.SetComputeResourceSet(0, resourceSet);
                commandList.SetComputeResourceSet(1, resourceSetParticles);
                // 16x16 thread groups cover the step grid. Example: StepSize 1000 needs ceil(62.5)
                // = 63 groups per axis.
                commandList.Dispatch(FloatExtensions.CeilUInt(generatorData.StepSize / 16f), FloatExtensions.CeilUInt(generatorData.StepSize / 16f), 1);
                // Particles are spawned only on the first iteration; later iterations keep
                // advancing the same particles held in the buffer.
                if (i == 0)
                {
                    commandList.SetPipeline(erosionPipelineSpawn);
                    commandList.SetComputeResourceSet(0, resourceSet);
                    commandList.SetComputeResourceSet(1, resourceSetParticles);
                    commandList.Dispatch(FloatExtensions.CeilUInt(totalDrops / (float)GetKernelSize()), 1, 1);
                }

                commandList.SetPipeline(erosionPipelineSimulate);
                commandList.SetComputeResourceSet(0, resourceSet);
                commandList.SetComputeResourceSet(1, resourceSetParticles);
                commandList.Dispatch(FloatExtensions.CeilUInt(totalDrops / (float)GetKernelSize()), 1, 1);

                // Keeps TextureTmp matched to the heights the simulate pass wrote into Texture1.
                commandList.CopyTexture(generatorData.Texture1, generatorData.TextureTmp);

                commandList.CopyTexture(indexTexture1, indexTexture0);

                // Progress is reported only for steps larger than 256; smaller steps run the whole
                // loop without yielding.
                if (generatorData.StepSize > 256)
                    if (WorldCreator.User.UpdateTerrainWhileGenerating)
                    {
                        if (i % loopIterations == 0)
                        {
                            // Submits and waits so the preview can read Texture1, then calls Begin
                            // to reopen the command list for the remaining iterations.
                            WorldCreator.Renderer.FlushCommandsAndWait(commandList, true);
                            WorldCreator.Generator.UpdateTerrain(generatorData.StepSize, generatorData.Texture1);
                            WorldCreator.SceneView.Reset();
                            commandList.Begin();

                            // Progress is the fraction of iterations done.
                            yield return i / (float)maxLength;
                        }
                    }
                    else
                    {
                        // Reports about every 100 * 2^32 / (iterations × drops) iterations.
                        // Example: 512 iterations × 1048576 drops = 2^29, giving factor 8 and a
                        // report every 800 iterations. The i > 0 check skips the first iteration.
                        long total = (long)dataBuffer.Data.MaxLength * totalDrops;
                        long counter = 4L * 1024 * 1024 * 1024;
                        float factor2 = (float)((double)counter / total);
                        if (i > 0 && i % FloatExtensions.CeilInt(100.0f * factor2) == 0)
                            yield return i / (float)maxLength;
                    }
            }

            // Both values are percentages. Example: LevelStep 50 and GeneralStrength 80 give 0.5 ×
            // 0.8 = 0.4.
            finalizePipeline.DataBuffer.Data.Strength = (LevelStep[generatorData.StepIndex] * 0.01f) * GeneralStrength * 0.01f;

            finalizePipeline.Dispatch(generatorData);
            // The final progress value after the finalize dispatch has been recorded.
            yield return 0.99f;
        }

        /// <summary>
        /// Rebuilds the three compute pipelines created by InitSim.
        /// </summary>
        public override void Rebuild()
        {
            erosionPipelineSimulate.Rebuild();
            erosionPipelineSpawn.Rebuild();
            erosionPipelineClear.Rebuild();
        }

        /// <summary>
        /// The null checks allow Dispose before InitSim has created the pipelines.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            erosionPipelineSimulate?.Dispose();
            erosionPipelineSpawn?.Dispose();
            erosionPipelineClear?.Dispose();

            finalizePipeline?.ReleaseResources();
        }

        /// <summary>
        /// Compiles an HLSL source to SPIR-V, using the file name without extension as the entry
        /// point, and creates the output directory first.
        /// </summary>
        private void CompileAndSaveShader(string shader)
        {
            string path = this.shaderFolder + shader;

            ManagedShader shaderModule = ManagedShader.FromFile(path);
            string outputFile = this.outputFolder + Path.ChangeExtension(shader, ".spv");
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            File.WriteAllBytes(outputFile, shaderModule.CompileToSpirv(ShaderStages.Compute, Path.GetFileNameWithoutExtension(shader)));
        }

        /// <summary>
        /// Writes the finalize shader and the three particle shaders that InitSim loads as .spv
        /// files.
        /// </summary>
        public override void CompileAndSave()
        {
            finalizePipeline.SaveCompiledShader();
            CompileAndSaveShader("SpawnParticle.hlsl");
            CompileAndSaveShader("SimulateParticle.hlsl");
            CompileAndSaveShader("ClearTexture.hlsl");
        }

        /// <summary>
        /// Uploaded as a structured buffer, so the field order and the size (six floats, 24 bytes)
        /// must match the shader's particle struct.
        /// </summary>
        struct ParticleData
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Sediment;
            public float Water;
        }

        /// <summary>
        /// Holds the blend strength that the finalize pass reads.
        /// </summary>
        struct FinalizeParams
        {
            public float Strength;
        }

        /// <summary>
        /// The field order must match the shader's constant buffer: six ints, then 17 floats, 23
        /// four-byte fields in total.
        /// </summary>
        struct ErosionParams
        {
            public int Seed;
            public int TotalDrops;
            public int MaxLength;
            public int CurrentStep;
            public int Smoothing;
            public int UseRainMap;
            public float Delta;
            public float Accelleration;
            public float Density;
            public float Friction;
            public float InitialWater;
            public float WaterEliminationThreshold;
            public float VelocityEliminationThreshold;
            public float TransportRate;
            public float Evaporation;
            public float ErosionStrength;
            public float SedimentLoss;
            public float WindDir;
            public float WindStrength;
            public float ErosionMultiplier;
            public float DepositionMultiplier;
            public float FlowRotation;
            public float RandomRotation;
        }
    }
}
