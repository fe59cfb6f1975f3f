/*
 * Builds a terrain heightmap on the GPU in a sequence of doubling steps, then derives biome
 * weights, material gradients and textures, a min/max pyramid, a height range and an optional
 * seamlessly tiled result. Initialize creates layouts and pipelines, sizes the textures through
 * UpdateBuffers, then runs GenerateBiomes and Generate. Later runs go through Generate or
 * GenerateWithProgress, which yields a progress fraction so a caller can spread the work across
 * frames. Almost all work is recorded into the one command list owned by generatorData, and each
 * method checks CommandBufferBegun before beginning, ending or submitting it. Settings are read
 * from static WorldCreator properties on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using Veldrid;
using Veldrid.ImageSharp;
using Vulkan;
using WorldCreator3.Generating.Biomes;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Core.Types;
using DistributionEditor;
using HeightMapGeneration;
using TextureCompute;

namespace WorldCreator3.Generating
{
    /// <summary>
    /// Owns the GPU textures and pipelines of the generator; sized resources are replaced, not
    /// resized, whenever UpdateBuffers, UpdateSatelliteMap or GenerateBiomes sees a changed
    /// resolution or biome count.
    /// </summary>
    public class Generator
    {
        /// <summary>
        /// These accessors read WorldCreator on every use, so a replaced settings object is picked
        /// up on the next call without any rebinding here.
        /// </summary>
        private static TerrainBase TerrainBase => WorldCreator.Properties.TerrainBase;
        private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;
        private static Renderer Renderer => WorldCreator.Renderer;

        public Texture FinalHeightMap
        {
            get { return finalHeightMap; }
        }

        /// <summary>
        /// Returns the tiled map whenever no untiled copy exists, which is the case after a run
        /// with neither seamless axis enabled, because GenerateWithProgress frees the copy then.
        /// </summary>
        public Texture FinalHeightMapNoTiling
        {
            get { return finalHeightMap_NoTiling ?? finalHeightMap; }
        }

        /// <summary>
        /// View over finalHeightMap, recreated with it in UpdateBuffers; UpdateBuffers also treats
        /// a non-null view as a sign that the textures already exist.
        /// </summary>
        public TextureView Heightmap { get; private set; }

        public Texture BaseMap
        {
            get { return baseMap; }
        }

        /// <summary>
        /// CPU-readable staging texture at the satellite map resolution; only UpdateSatelliteMap
        /// replaces it.
        /// </summary>
        public Texture SatelliteMapStaging
        {
            get => satelliteMapStaging;
            private set => satelliteMapStaging = value;
        }

        public TextureView Weightmap
        {
            get => biomeTexturingPipeline.WeightTexture;
        }

        /// <summary>
        /// Filled from a one-texel readback after the main steps, before seamless blending, so it
        /// reflects the heightmap as it was before that blend.
        /// </summary>
        public RangeF TerrainHeightRange
        {
            get => terrainHeightRange;
            private set => terrainHeightRange = value;
        }

        public TextureView MinMaxTexture
        {
            get => minMaxGenerator.MinMaxTexture;
        }

        public Texture MinMaxTextureWhole
        {
            get => minMaxGenerator.MinMaxRealTexture;
        }

        public Texture BiomeTexture
        {
            get { return biomeTexture; }
        }

        public GeneratorData GeneratorData
        {
            get { return generatorData; }
        }

        public ManagedDataBuffer<BiomeData> BiomeDataBuffer
        {
            get { return biomeDataBuffer; }
        }

        public ResourceLayout BiomeInfoLayout
        {
            get { return biomeInfoLayout; }
        }

        public ResourceSet BiomeTextureSet { get; private set; }

        public Texture Heatmap
        {
            get => distributionResources.FinalTexture;
        }

        /// <summary>
        /// Milliseconds of the current or last run; read while a run is going, it gives the time
        /// elapsed so far.
        /// </summary>
        public int GeneratorTime
        {
            get => (int) stopwatch.ElapsedMilliseconds;
        }

        private Texture finalHeightMap = null;
        private Texture finalHeightMap_NoTiling = null;
        private Texture baseMap = null;
        private Texture weightmap = null;
        /// <summary>
        /// One-texel R32G32 float staging texture that receives a texel from the min/max pyramid
        /// and is mapped as RangeF.
        /// </summary>
        private Texture rangeBuffer = null;
        private Texture biomeTexture = null;
        private Texture satelliteMapStaging = null;
        private RangeF terrainHeightRange;
        /// <summary>
        /// Per-step timings indexed by generatorData.StepIndex, which runs from 1 to the step
        /// count, so step indices up to 19 fit.
        /// </summary>
        private readonly float[] generatorStageProgresses = new float[20];

        public DistributionResources HeatmapDistributionResources => distributionResources;

        public FlowPipeline FlowPipeline => flowPipeline;

        public MinMaxPipeline MinMaxPipeline => minMaxGenerator;

        private HeightMapGenerator biomeTexturingPipeline;
        private BaseShapeGenerator baseShapeGenerator;
        private GeneratorData generatorData;
        /// <summary>
        /// The first buffer is indexed by BiomeIndex; the inverted one is filled in active-biome
        /// enumeration order and carries each biome's index packed into InheritFilters.
        /// </summary>
        private ManagedDataBuffer<BiomeData> biomeDataBuffer = null, biomeDataInvertedBuffer = null;
        private ResourceLayout biomeInfoLayout;
        private JumpFloodBiomePipeline jumpFloodBiomePipeline;
        private ClearPipeline clearPipeline;
        private FlowPipeline flowPipeline;
        private ComputeTextureWriter upscaleDownscalePipeline;
        private SeamlessTerrain.SeamlessBlendPipeline seamlessBasemapPipeline;
        private SeamlessBlending.SeamlessBlendPipeline seamlessPipeline;
        private MinMaxPipeline minMaxGenerator;
        private BiomeBakePipeline biomeBakePipeline;
        private Stopwatch stopwatch = new Stopwatch();
        private FilterDistributionPipeline filterDistributionPipeline;
        private DistributionResources distributionResources;

        /// <summary>
        /// Only CPU-side state is built here; every pipeline and texture stays null until
        /// Initialize runs.
        /// </summary>
        public Generator()
        {
            generatorData = new GeneratorData();
            clearPipeline = new ClearPipeline();
        }

        public BaseShapeGenerator BaseShapeGenerator
        {
            get { return baseShapeGenerator; }
        }

        /// <summary>
        /// Take the solid height, and scale it appropriately for the generator.
        /// </summary>
        public float ToGeneratorHeight(float height) => height / TerrainBase.GetHeightScale();

        /// <summary>
        /// Take the generator height, and scale it to solid world units.
        /// </summary>
        public float FromGeneratorHeight(float height) => height * TerrainBase.GetHeightScale();

        public void Initialize()
        {
            var resFactory = Renderer.Graphics.ResourceFactory;
            // Texture first, structured buffer second; BiomeTextureSet is built against this
            // layout with biomeTexture and biomeDataBuffer in that order.
            biomeInfoLayout = resFactory.CreateResourceLayout(
                new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("sourceTexture", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("BiomeParameters", ResourceKind.StructuredBufferReadOnly, ShaderStages.Compute)));

            // Staging usage lets GenerateWithProgress map this texture for reading after the GPU
            // has finished.
            rangeBuffer = resFactory.CreateTexture(new TextureDescription(1, 1, 1, 1, 1, PixelFormat.R32_G32_Float,
                TextureUsage.Staging, TextureType.Texture2D));

            // On the first call no heightmap exists yet, so UpdateBuffers skips its resample and
            // GenerateMinMax branch, which is why it can run before minMaxGenerator is created
            // below.
            UpdateBuffers();

            baseShapeGenerator = new BaseShapeGenerator(generatorData);
            jumpFloodBiomePipeline = new JumpFloodBiomePipeline();
            biomeBakePipeline = new BiomeBakePipeline();
            flowPipeline = new FlowPipeline(generatorData);
            upscaleDownscalePipeline = new ComputeTextureWriter();
            seamlessBasemapPipeline = new SeamlessTerrain.SeamlessBlendPipeline();
            biomeTexturingPipeline = new HeightMapGenerator();
            seamlessPipeline = new SeamlessBlending.SeamlessBlendPipeline();
            minMaxGenerator = new MinMaxPipeline();
            // Min/max, clear and seamless pipelines create their GPU resources here, before
            // GenerateBiomes and Generate use them.
            minMaxGenerator.Initialize();
            clearPipeline.Initialize();
            seamlessPipeline.CreateResources();
            filterDistributionPipeline = new FilterDistributionPipeline();
            distributionResources = new DistributionResources();

            // Biomes are generated first so that biomeTexture, the biome data buffers and
            // BiomeTextureSet exist before the first heightmap run.
            GenerateBiomes();
            Generate();
        }

        /// <summary>
        /// Replaces the satellite staging texture only when the configured resolution differs from
        /// its current size.
        /// </summary>
        public void UpdateSatelliteMap()
        {
            uint w = TerrainBase.GetSatMapResolution().X;
            uint h = TerrainBase.GetSatMapResolution().Y;

            // For example, a 2048x2048 setting with an existing 2048x2048 texture returns here and
            // keeps the old one.
            if (SatelliteMapStaging != null && SatelliteMapStaging.Width == w && SatelliteMapStaging.Height == h) return;

            SatelliteMapStaging?.Dispose();

            var factory = Renderer.Graphics.ResourceFactory;
            SatelliteMapStaging = factory.CreateTexture(new TextureDescription(w, h, 1, 1, 1,
                PixelFormat.R8_G8_B8_A8_UNorm_SRgb,
                TextureUsage.Staging, TextureType.Texture2D));
        }

        /// <summary>
        /// Resizes the heightmap and basemap to the generator resolution, carrying their old
        /// contents over by resampling so the scene keeps showing the previous terrain at the new
        /// size.
        /// </summary>
        public void UpdateBuffers()
        {
            uint w = TerrainBase.GetGeneratorTerrainResolution().X;
            uint h = TerrainBase.GetGeneratorTerrainResolution().Y;

            // Nothing is done when the view exists and the heightmap already has the requested
            // width and height.
            if (Heightmap != null && w == finalHeightMap.Width && h == finalHeightMap.Height) return;

            // Any size change resets the full satellite resolution setting.
            TerrainBase.FullSatelliteResolution = false;

            // Waits for pending work so no recorded command still refers to the textures about to
            // be replaced.
            Renderer.FlushCommandsAndWait(generatorData.CommandList, true);

            var factory = Renderer.Graphics.ResourceFactory;

            var oldBase = baseMap;
            var oldHeightmap = finalHeightMap;
            Heightmap?.Dispose();
            // Full mip chain with Storage usage, so compute passes can write it and
            // GenerateMipmaps can fill the lower levels.
            finalHeightMap = factory.CreateTexture(new TextureDescription(w, h, 1, RenderUtil.GetMipCount(w, h, 1), 1, PixelFormat.R32_Float,
                TextureUsage.Sampled | TextureUsage.Storage | TextureUsage.GenerateMipmaps, TextureType.Texture2D));

            Heightmap = factory.CreateTextureView(finalHeightMap);

            baseMap = factory.CreateTexture(new TextureDescription(w, h, 1, RenderUtil.GetMipCount(w, h, 1), 1, PixelFormat.B8_G8_R8_A8_UNorm,
                TextureUsage.Sampled | TextureUsage.Storage | TextureUsage.GenerateMipmaps, TextureType.Texture2D, TextureSampleCount.Count1));

            // The old textures are kept alive until the resample commands have run; the flush
            // below waits for them before the disposals that follow.
            if (oldHeightmap != null)
            {
                generatorData.CommandList.CopyResampleTexture(oldHeightmap, finalHeightMap);
                generatorData.CommandList.CopyResampleTexture(oldBase, baseMap);
                generatorData.CommandList.GenerateMipmaps(baseMap);
                // The min/max pyramid is rebuilt from the resampled heightmap, so its size matches
                // the new texture.
                GenerateMinMax();

                Renderer.FlushCommandsAndWait(generatorData.CommandList, true);
            }

            oldHeightmap?.Dispose();
            oldBase?.Dispose();

            finalHeightMap.Name = "Heightmap Texture";
            Heightmap.Name = "Heightmap Texture View";
            baseMap.Name = "BaseMap Texture";

            // Generator working textures are rebuilt at the new size, and the satellite staging
            // texture is checked against its own setting.
            generatorData.Rebuild((uint) w, (uint) h);
            UpdateSatelliteMap();
        }

        /// <summary>
        /// Yields enabled filters of the given biome first, then recurses into each child biome,
        /// giving a depth-first, parent-first order.
        /// </summary>
        private IEnumerable<FilterProperties> EnumerateFilters(Biome biome)
        {
            foreach (var biomeFilter in biome.Filters)
            {
                if (biomeFilter.Settings.Enabled)
                    yield return biomeFilter;
            }

            foreach (Biome subBiomes in biome)
            foreach (FilterProperties subBiomeFilter in EnumerateFilters(subBiomes))
                if (subBiomeFilter.Settings.Enabled)
                    yield return subBiomeFilter;
        }

        /// <summary>
        /// Runs the whole generation synchronously by draining the iterator and discarding each
        /// progress value.
        /// </summary>
        public void Generate()
        {
            foreach (float unused in GenerateWithProgress())
            {
            }
        }

        /// <summary>
        /// Progress is split into 0.8 for the heightmap steps, 0.1 for gradient heatmaps and 0.1
        /// for texturing; the last value yielded is 1.
        /// </summary>
        public IEnumerable<float> GenerateWithProgress()
        {
            float mainProgress = 0.8f;
            float biomesProgress = 0.1f;
            float texturingProgress = 0.1f;

            // UpdateBuffers can flush and replace finalHeightMap, so it runs before any command
            // for this run is recorded.
            UpdateBuffers();
            generatorData.Update();
            PrepareGradientTextures();

            if (!generatorData.CommandList.CommandBufferBegun)
            {
                generatorData.CommandList.Begin();
            }

            // stopwatch times the whole run; generatorData.Stopwatch times only the span between
            // two progress yields.
            stopwatch.Reset();
            stopwatch.Start();
            generatorData.Stopwatch.Restart();

            clearPipeline.Update(generatorData);

            int stepCount = TerrainBase.StepCount;
            Biome biome = BiomeSettings.RootBiome;

            int counter = 0;

            TimeSpan estimatedTime = TimeSpan.Zero;
            // The estimate adds, for each step, the time of each active filter of each active
            // biome that is active in that step, using the same step index the main loop later
            // passes to IsActive.
            for (int l = 0; l < stepCount; l++)
            {
                if (WorldCreator.User.GenerateFilters)
                {
                    foreach (Biome bio in biome.GetActiveBiomes(false, true))
                    {
                        foreach (FilterProperties filterProperties in bio.GetActiveFilterProperties(false))
                        {
                            if (!filterProperties.Settings.Filter.IsActive(l)) continue;
                            estimatedTime += filterProperties.Settings.Filter.GetGeneratorTime(l);
                        }
                    }
                }
            }

            foreach (DistributionProperty textureDistribution in biome.GetActiveTextureDistributions(false))
            {
                estimatedTime += textureDistribution.GetTotalGeneratorTime(stepCount);
            }

            // Gradient segments count only when the asset has segments and the segment yields a
            // distribution.
            foreach (TextureProperties textureProperties in biome.GetActiveTextureProperties(false))
                if (textureProperties.Settings.GradientInfo?.GradientAsset?.Segments != null)
                {
                    var gradientInfo = textureProperties.Settings.GradientInfo;

                    foreach (var segmentGradient in gradientInfo.GradientAsset.Segments)
                    {
                        DistributionProperty distribution = segmentGradient.DistributionType?.GetDistribution();
                        if (distribution != null)
                            estimatedTime += distribution.GetTotalGeneratorTime(stepCount);
                    }
                }
            
            // The scale is the actual-to-estimated ratio stored at the end of the previous run: if
            // that run took twice its estimate, this estimate is doubled.
            estimatedTime *= WorldCreator.User.PerformanceTimeScale;
            // True when the estimated run is longer than the per-frame budget; only then are
            // partial results copied to the scene during the steps.
            var stepTimeTarget = estimatedTime.TotalMilliseconds > WorldCreator.User.GeneratorTimePerFrame;

            using (Fence generateFence = Renderer.Graphics.ResourceFactory.CreateFence(false))
            {
                baseShapeGenerator.Begin(generatorData);

                // StepSize is 2 raised to StepIndex: index 0 gives StepIndex 1 and StepSize 2,
                // index 3 gives StepIndex 4 and StepSize 16.
                for (int index = 0; index < stepCount; index++)
                {
                    int ind = index + 1;
                    int size = 1 << ind;
                    generatorData.StepIndex = ind;
                    generatorData.StepSize = size;
                    generatorData.HighestIndex = stepCount + 1;
                    // FirstWrite is set to 1 at the start of every step and cleared once a biome's
                    // Process returns true, so biomes processed after it in the same step see 0.
                    generatorData.ConstantBuffer.Data.FirstWrite = 1;
                    // Base shape passes use the reversed active-biome order; the filter passes
                    // below use the unreversed order.
                    Biome[] activeBiomes = biome.GetActiveBiomes(false, true).Reverse().ToArray();

                    generatorData.StepSize = size;
                    foreach (var bio in activeBiomes)
                    {
                        baseShapeGenerator.DoUpscaling(generatorData, bio);
                    }

                    foreach (var bio in activeBiomes)
                    {
                        if (baseShapeGenerator.Process(generatorData, bio))
                        {
                            generatorData.ConstantBuffer.Data.FirstWrite = 0;
                        }
                    }

                    // After the base shape passes, the area is reset to the full size held in the
                    // constant buffer before it is uploaded.
                    generatorData.ConstantBuffer.Data.Area = new StoreVector4<int>(
                        0,
                        0,
                        (int) generatorData.ConstantBuffer.Data.Size.X,
                        (int) generatorData.ConstantBuffer.Data.Size.Y
                    );
                    generatorData.ConstantBuffer.Update(generatorData.CommandList);
                    generatorData.Swap();

                    // Records whether any filter paused this step; a step with a pause skips the
                    // preview update below.
                    bool flushed = false;

                    if (WorldCreator.User.GenerateFilters)
                    {
                        foreach (Biome bio in biome.GetActiveBiomes(false, true))
                        {
                            // Set index and offset
                            generatorData.Biome = bio;
                            generatorData.ConstantBuffer.Data.BiomeIndex = (uint) bio.BiomeIndex;
                            // Counts the active biomes from this one onward: with 5 active biomes
                            // and index 2 this is 3.
                            generatorData.ConstantBuffer.Data.SubBiomeCount = (uint) (BiomeSettings.RootBiome.GetActiveBiomeCount() - bio.BiomeIndex);

                            foreach (FilterProperties filterProperties in bio.GetActiveFilterProperties(false))
                            {
                                if (!filterProperties.Settings.Filter.IsActive(index)) continue;

                                // Invert goes into bit 0 and the comparison operation into the
                                // bits above: Invert true with comparison 2 gives 1 | 4 = 5.
                                generatorData.ConstantBuffer.Data.Operation = (uint) (filterProperties.Settings.Filter.Invert ? 1 : 0) | (uint) ((int) filterProperties.Settings.Filter.OperationCompare << 1);
                                generatorData.ConstantBuffer.Update(generatorData.CommandList);

                                // The constant buffer is uploaded before Begin and again after it,
                                // so values Begin writes to it reach the GPU too.
                                filterProperties.Settings.Filter.Begin(generatorData);
                                generatorData.ConstantBuffer.Update(generatorData.CommandList);

                                filterProperties.Settings.Filter.DoDistribution(filterProperties);

                                // A value below 1 is a pause point: the list is flushed, the
                                // step's time stored, a progress fraction yielded, and recording
                                // restarts; values of 1 or more cause no pause.
                                foreach (var value in filterProperties.Settings.Filter.Process())
                                {
                                    if (value < 1f)
                                    {
                                        Renderer.FlushCommandsAndWait(generatorData.CommandList, true);
                                        generatorStageProgresses[generatorData.StepIndex] = (float) generatorData.Stopwatch.Elapsed.TotalMilliseconds;
                                        // Elapsed ticks over estimated ticks, scaled by 0.8, with
                                        // Math.Max avoiding division by zero: 2 s elapsed of an 8
                                        // s estimate gives 0.2.
                                        yield return (float) stopwatch.ElapsedTicks / (float) Math.Max(estimatedTime.Ticks, 1) * mainProgress;
                                        generatorData.Stopwatch.Restart();
                                        if (!generatorData.CommandList.CommandBufferBegun)
                                        {
                                            generatorData.CommandList.Begin();
                                        }

                                        flushed = true;
                                        counter++;
                                    }
                                }

                                // Working textures are released and the filter ended before Swap,
                                // once per filter.
                                generatorData.ReleaseTextures();
                                filterProperties.Settings.Filter.End();

                                generatorData.Swap();
                            }
                        }
                    }

                    // From the ninth step on, a long run without a pause in this step copies its
                    // working texture into finalHeightMap so the scene shows the partial terrain.
                    if (stepTimeTarget && index > 7 && !flushed)
                    {
                        UpdateTerrain(size, generatorData.Texture0);
                        WorldCreator.SceneView.Reset(true);
                    }

                    // Each step ends by waiting for the GPU, so the next step's setup starts from
                    // finished results.
                    Renderer.FlushCommandsAndWait(generatorData.CommandList, true);
                }

                generatorData.ReleaseTextures();
                Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true);

                // The flush can leave the list ended, so it is begun again before the final copy.
                if (!generatorData.CommandList.CommandBufferBegun)
                {
                    generatorData.CommandList.Begin();
                }

                // Barriers order the work: compute writes before the transfer into finalHeightMap,
                // the transfer before mip generation, and mip writes before any shader read.
                generatorData.CommandList.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
                upscaleDownscalePipeline.WriteSlice(generatorData.CommandList, generatorData.Texture0, finalHeightMap, generatorData.StepSize);
                generatorData.CommandList.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.Transfer);

                generatorData.CommandList.GenerateMipmaps(finalHeightMap);
                generatorData.CommandList.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.AllCommands);
                minMaxGenerator.Rebuild(finalHeightMap);
                minMaxGenerator.Update(generatorData.CommandList, generatorData.Texture0);

                generatorData.CommandList.Barrier(VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
                // Copies one texel from the last mip level of the min/max texture, the top of the
                // pyramid, into rangeBuffer.
                generatorData.CommandList.CopyTexture(minMaxGenerator.MinMaxRealTexture, 0, 0, 0, minMaxGenerator.MinMaxRealTexture.MipLevels - 1, 0,
                    rangeBuffer, 0, 0, 0, 0, 0,
                    1, 1, 1, 1);
                generatorData.CommandList.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
                // The list is submitted and the device is idle before the staging texture is
                // mapped, so the readback holds this run's values.
                generatorData.CommandList.End();
                Renderer.Graphics.SubmitCommands(generatorData.CommandList);
                Renderer.Graphics.WaitForIdle();

                this.terrainHeightRange = Renderer.Graphics.Map<RangeF>(rangeBuffer, MapMode.Read)[0];
                Renderer.Graphics.Unmap(rangeBuffer);

                var heightMap = finalHeightMap;

                // Gradient progress is mapped to 0.8–0.9 and texturing to 0.9–1.0: a texturing
                // value of 0.5 is yielded as 0.95.
                foreach (float value in GenerateGradientHeatmaps(heightMap, false))
                {
                    yield return value * biomesProgress + mainProgress;
                }

                foreach (float value in GenerateTextures(heightMap))
                {
                    yield return value * texturingProgress + mainProgress + biomesProgress;
                }

                // The current TerrainBase settings are read here, because TileX and TileZ are
                // assigned only at 504. The untiled copy therefore
                // follows this run's tiling state.
                if (TerrainBase.SeamlessX || TerrainBase.SeamlessZ)
                {
                    if (finalHeightMap_NoTiling == null || finalHeightMap_NoTiling.Height != finalHeightMap.Height || finalHeightMap_NoTiling.Width != finalHeightMap.Width)
                    {
                        // Waits for pending work before disposing the old copy, because recorded
                        // commands may still refer to it.
                        if (finalHeightMap_NoTiling != null)
                        {
                            Renderer.FlushCommandsAndWait(generatorData.CommandList, true);
                            finalHeightMap_NoTiling.Dispose();
                        }

                        finalHeightMap_NoTiling = finalHeightMap.Copy(generatorData.CommandList);
                    }
                    else
                    {
                        generatorData.CommandList.CopyTexture(finalHeightMap, finalHeightMap_NoTiling);
                    }
                }
                else
                {
                    // With no seamless axis, the untiled copy is freed and FinalHeightMapNoTiling
                    // falls back to the tiled map.
                    if (finalHeightMap_NoTiling != null)
                    {
                        Renderer.FlushCommandsAndWait(generatorData.CommandList, true);
                        finalHeightMap_NoTiling?.Dispose();
                        finalHeightMap_NoTiling = null;
                    }
                }

                seamlessPipeline.TileX = TerrainBase.SeamlessX;
                seamlessPipeline.TileZ = TerrainBase.SeamlessZ;
                seamlessPipeline.OperationX = TerrainBase.SeamlessOperationX;
                seamlessPipeline.OperationZ = TerrainBase.SeamlessOperationZ;
                seamlessPipeline.BlendX = TerrainBase.SeamlessXBlendSize;
                seamlessPipeline.BlendZ = TerrainBase.SeamlessZBlendSize;

                // Blending changes finalHeightMap in place, so its mips and the min/max pyramid
                // are rebuilt afterwards to match; terrainHeightRange is not read again.
                seamlessPipeline.Render(generatorData, finalHeightMap);

                generatorData.CommandList.GenerateMipmaps(finalHeightMap);

                minMaxGenerator.Rebuild(finalHeightMap);
                minMaxGenerator.Update(generatorData.CommandList, generatorData.Texture0);

                Renderer.FlushCommandsAndWait(generatorData.CommandList, true);

                generatorData.End();
                stopwatch.Stop();
                // Stores actual over estimated time, clamped to 0.1–100, for the next run's
                // estimate: 3000 ms against a 1500 ms estimate stores 2.
                WorldCreator.User.PerformanceTimeScale = Math.Clamp((float) stopwatch.ElapsedTicks / estimatedTime.Ticks, 0.1f, 100f);

                yield return 1f;
            }
        }

        /// <summary>
        /// Updates each active material whose gradient type is not None, forwarding its progress;
        /// it yields nothing when material generation is off. GenerateWithProgress passes false and
        /// runs texturing itself so it can scale that progress separately.
        /// </summary>
        public IEnumerable<float> GenerateGradientHeatmaps(Texture heightmap, bool generateTextures)
        {
            if (!WorldCreator.User.GenerateMaterials)
                yield break;

            foreach ((TextureProperties textureProperty, Biome textureBiome) in BiomeSettings.GetActiveTextureProperties(null))
            {
                if (textureProperty.Settings.GradientInfo.GradientType == GradientType.None)
                    continue;
                foreach (float value in textureProperty.Settings.GradientInfo.Update(textureBiome, generatorData.CommandList))
                {
                    yield return value;
                }
            }

            if (!generateTextures)
                yield break;

            foreach (float value in GenerateTextures(heightmap))
            {
                yield return value;
            }
        }

        /// <summary>
        /// Calls GetWeightTexture for each gradient material and does not keep the result, then
        /// points the texturing pipeline at the current finalHeightMap.
        /// </summary>
        private void PrepareGradientTextures()
        {
            foreach ((TextureProperties textureProperty, Biome _) in BiomeSettings.GetActiveTextureProperties(null))
            {
                if (textureProperty.Settings.GradientInfo.GradientType != GradientType.None)
                    textureProperty.Settings.GradientInfo.GetWeightTexture();
            }

            UpdateTexturingResources();
        }

        /// <summary>
        /// Working textures are released first, then the texturing pipeline is rebuilt from the
        /// root biome before its progress values are forwarded.
        /// </summary>
        public IEnumerable<float> GenerateTextures(Texture heightMap)
        {
            generatorData.ReleaseTextures();

            biomeTexturingPipeline.Regenerate(BiomeSettings.RootBiome);
            foreach (float progress in biomeTexturingPipeline.GenerateHeightMap(
                generatorData.CommandList, heightMap))
            {
                yield return progress;
            }
        }

        public void UpdateTexturingResources()
        {
            biomeTexturingPipeline.UpdateResources(generatorData.CommandList, finalHeightMap);
        }

        /// <summary>
        /// Renumbers the biomes from 0 and fills both biome buffers from the active biomes, then
        /// rebuilds BiomeTextureSet.
        /// </summary>
        public void UpdateBiomeDistributionSettings(CommandList cl = null)
        {
            int index = 0;
            BiomeSettings.RootBiome.UpdateIndices(ref index);

            Biome[] rootActiveBiomes = BiomeSettings.RootBiome.GetActiveBiomes(false, true).ToArray();

            biomeDataBuffer ??= new ManagedDataBuffer<BiomeData>(false);
            biomeDataInvertedBuffer ??= new ManagedDataBuffer<BiomeData>(false);
            biomeDataBuffer.Data = new BiomeData[rootActiveBiomes.Length];
            biomeDataInvertedBuffer.Data = new BiomeData[rootActiveBiomes.Length];

            int i = 0;
            foreach (Biome b in rootActiveBiomes)
            {
                // The first buffer is written at BiomeIndex, so each active biome's index must be
                // below the active count; the inverted buffer is written in enumeration order.
                ref var bio = ref biomeDataBuffer.Data[b.BiomeIndex];
                // Start stays below 1, and Size gets 1e-05 added so a zero-width range still has a
                // positive size: a range of 0.2 to 0.2 gives Start 0.2 and Size 0.00001.
                bio.Start = Math.Min(b.BiomeDistribution.BlendRange.Min, 0.99999f);
                bio.Size = b.BiomeDistribution.BlendRange.Max - b.BiomeDistribution.BlendRange.Min + 1e-05f;
                bio.Color = b.Color.ToVector4();
                bio.Operation = (uint) b.Operation;
                bio.InheritFilters = (uint) (b.InheritFilters ? 1 : 0);

                biomeDataInvertedBuffer.Data[i] = bio;
                // The inverted copy packs BiomeIndex above the inherit flag in bit 0: inherit true
                // with index 3 gives 1 | 6 = 7.
                biomeDataInvertedBuffer.Data[i].InheritFilters |= (uint) (b.BiomeIndex << 1);

                i++;
            }

            // With no list given, the main command list is begun, ended and submitted here;
            // otherwise the uploads are recorded into the caller's list for the caller to submit.
            if (cl == null)
            {
                Renderer.MainCommandList.Begin();
                biomeDataBuffer.Update(cl);
                biomeDataInvertedBuffer.Update(cl);
                Renderer.MainCommandList.End();
                Renderer.Graphics.SubmitCommands(Renderer.MainCommandList);
            }
            else
            {
                biomeDataBuffer.Update(cl);
                biomeDataInvertedBuffer.Update(cl);
            }

            // Both lists are waited on before the resource set is disposed and recreated, so no
            // pending work uses the old set.
            Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true);
            Renderer.FlushCommandsAndWait(WorldCreator.Generator.generatorData.CommandList, true);

            BiomeTextureSet?.Dispose();
            BiomeTextureSet = Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(biomeInfoLayout, biomeTexture, biomeDataBuffer.DeviceBuffer));
        }

        /// <summary>
        /// Fills the heatmap for the selected material or filter, using the focused distribution
        /// control's root when one is found. With the heatmap hidden, it waits on both lists and
        /// releases the distribution resources instead.
        /// </summary>
        public void GenerateHeatmap()
        {
            if (!WorldCreator.User.ShowHeatmap)
            {
                Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true);
                Renderer.FlushCommandsAndWait(WorldCreator.Generator.generatorData.CommandList, true);
                distributionResources.Release();
                return;
            }

            generatorData.ReleaseTextures();

            DistributionProperty property;

            IFilter filter = null;

            if (BiomeSettings.SelectedProperty == BiomeProperty.Materials)
            {
                // Nothing is generated without a selected material or filter, or when another
                // property is selected.
                if (BiomeSettings.SelectedTexture == null) return;
                property = BiomeSettings.SelectedTexture.Distribution?.RootDistribution;
            }
            else if (BiomeSettings.SelectedProperty == BiomeProperty.Filters)
            {
                if (BiomeSettings.SelectedFilter == null) return;
                property = BiomeSettings.SelectedFilter.Distribution?.RootDistribution;
                // Only the filter branch passes a filter to the distribution pipeline; materials
                // pass null.
                filter = BiomeSettings.SelectedFilter.Settings.Filter;
            }
            else return;

            var control = WorldCreator.UIManager.Canvases[0].GetFocusControl();
            var distributionControl = control?.FindSelfOrParent<DistributionControl>();

            if (distributionControl?.GetRoot != null)
                property = distributionControl.GetRoot;

            // The list's state is kept: it is ended and submitted only when this method began it.
            bool begun = generatorData.CommandList.CommandBufferBegun;
            if (!begun)
                generatorData.CommandList.Begin();

            // The area is set to the final terrain resolution, not the generator resolution.
            var res = TerrainBase.GetFinalTerrainResolution();
            generatorData.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, (int) res.X, (int) res.Y);
            generatorData.ConstantBuffer.Update(generatorData.CommandList);

            distributionResources.Update(filterDistributionPipeline);
            filterDistributionPipeline.Set(BiomeSettings.SelectedBiome, property);
            filterDistributionPipeline.Generate(generatorData.CommandList, generatorData, distributionResources, filter, property?.GetActiveProperties(false, true));

            if (!begun)
            {
                generatorData.CommandList.End();
                Renderer.Graphics.SubmitCommands(generatorData.CommandList);
            }
        }

        /// <summary>
        /// Copies FinalTexture, at the final terrain resolution, into the target's corner. A target of
        /// the height map's size (each side rounded up to a power of two) can be larger; its other
        /// texels are left as they are. The list is ended and submitted even if the caller began it,
        /// then begun again.
        /// </summary>
        public void GenerateHeatmap(DistributionProperty property, Texture texture)
        {
            generatorData.ReleaseTextures();

            bool begun = generatorData.CommandList.CommandBufferBegun;
            if (!begun)
                generatorData.CommandList.Begin();

            var res = TerrainBase.GetFinalTerrainResolution();
            generatorData.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, (int) res.X, (int) res.Y);
            generatorData.ConstantBuffer.Update(generatorData.CommandList);

            distributionResources.Update(filterDistributionPipeline);
            filterDistributionPipeline.Set(BiomeSettings.SelectedBiome, property);
            filterDistributionPipeline.Generate(generatorData.CommandList, generatorData, distributionResources, null, property?.GetActiveProperties(false, true));

            // Makes the compute writes of FinalTexture visible to the transfer copy that follows.
            generatorData.CommandList.Barrier(VkAccessFlags.ShaderWrite,
                VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite,
                VkPipelineStageFlags.ComputeShader,
                VkPipelineStageFlags.Transfer);

            generatorData.CommandList.CopyTexture(distributionResources.FinalTexture, 0, 0, 0, 0, 0,
                texture, 0, 0, 0, 0, 0,
                texture.Width.Min(distributionResources.FinalTexture.Width), texture.Height.Min(distributionResources.FinalTexture.Height), texture.Depth, 1);

            generatorData.CommandList.End();
            Renderer.Graphics.SubmitCommands(generatorData.CommandList);

            // The list is begun again so a caller that had it open can keep recording.
            if (begun)
                generatorData.CommandList.Begin();

            generatorData.ReleaseTextures();
            generatorData.End();
            distributionResources.Update(null);
        }

        /// <summary>
        /// Waits for pending work, optionally deletes the working textures, then releases and ends
        /// generator data and stops the run timer.
        /// </summary>
        public void Abort(bool deleteResources)
        {
            Renderer.FlushCommandsAndWait(generatorData.CommandList, true);

            if (deleteResources)
                generatorData.DeleteWorkingTextures();
            generatorData.ReleaseTextures();

            generatorData.End();
            stopwatch.Stop();
        }

        /// <summary>
        /// Writes the given texture into finalHeightMap at the given step size, regenerates mips
        /// and the min/max pyramid, then ends, submits and waits for the device. The list must be
        /// begun on entry and is left ended.
        /// </summary>
        public void UpdateTerrain(int stepSize, Texture texture)
        {
            generatorData.CommandList.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
            upscaleDownscalePipeline.WriteSlice(generatorData.CommandList, texture, finalHeightMap,
                stepSize);
            generatorData.CommandList.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.Transfer);
            generatorData.CommandList.GenerateMipmaps(finalHeightMap);
            generatorData.CommandList.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.AllCommands);
            minMaxGenerator.Rebuild(finalHeightMap);
            minMaxGenerator.Update(generatorData.CommandList, texture);
            generatorData.CommandList.End();
            Renderer.Graphics.SubmitCommands(generatorData.CommandList);
            Renderer.Graphics.WaitForIdle();
        }

        /// <summary>
        /// Records mips and a min/max rebuild from finalHeightMap without submitting; UpdateBuffers
        /// flushes the list afterwards.
        /// </summary>
        private void GenerateMinMax()
        {
            generatorData.CommandList.GenerateMipmaps(finalHeightMap);
            generatorData.CommandList.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.AllCommands);
            minMaxGenerator.Rebuild(finalHeightMap);
            minMaxGenerator.Update(generatorData.CommandList, finalHeightMap);
        }

        /// <summary>
        /// Writes the raw bytes of the working texture, not finalHeightMap, to a file, with no
        /// header. The list must not be begun on entry, as this method begins it.
        /// </summary>
        public unsafe void Export(string path)
        {
            GraphicsDevice gd = Renderer.Graphics;
            Texture texture = generatorData.Texture0;

            TextureDescription description =
                new TextureDescription()
                {
                    Type = texture.Type,
                    Height = texture.Height,
                    Width = texture.Width,
                    Format = texture.Format,
                    ArrayLayers = 1,
                    Depth = texture.Depth,
                    MipLevels = 1,
                    Usage = TextureUsage.Staging,
                    SampleCount = texture.SampleCount
                };

            Texture copyTexture = gd.ResourceFactory.CreateTexture(description);

            // Waits for the device before recording and again after submitting, so the copy sees
            // finished data and the mapped staging texture holds it.
            gd.WaitForIdle();

            generatorData.CommandList.Begin();
            generatorData.CommandList.CopyTexture(texture, copyTexture, 0, 0);
            generatorData.CommandList.End();
            gd.SubmitCommands(generatorData.CommandList);
            gd.WaitForIdle();

            MappedResource map = gd.Map(copyTexture, MapMode.Read);

            using (UnmanagedMemoryStream stream = new UnmanagedMemoryStream((byte*) map.Data.ToPointer(), (long) map.SizeInBytes))
            {
                using FileStream file = File.Create(path);
                file.Write(new ReadOnlySpan<byte>(map.Data.ToPointer(), (int) map.SizeInBytes));
            }

            gd.Unmap(copyTexture);
        }

        public void GenerateBasemap(CommandList cl, Texture heightmap)
        {
            // Records the seamless basemap pass into the caller's list; submission is left to the
            // caller.
            seamlessBasemapPipeline.RunSeamlessPass(cl, heightmap);
        }

        /// <summary>
        /// Renumbers the biomes, rebuilds the biome texture array when needed, fills it and submits
        /// the main command list.
        /// </summary>
        public void GenerateBiomes()
        {
            int i = 0;
            BiomeSettings.RootBiome.UpdateIndices(ref i);
            CommandList cl = Renderer.MainCommandList;

            cl.Begin();

            Biome[] bios = BiomeSettings.RootBiome.GetActiveBiomes(false, true).ToArray();
            var res = TerrainBase.GetFinalTerrainResolution();

            // One array layer per active biome at the final terrain resolution; a change in biome
            // count or size recreates the texture.
            if (biomeTexture == null || bios.Length != biomeTexture.ArrayLayers || biomeTexture.Width != res.X || biomeTexture.Height != res.Y)
            {
                GraphicsDevice gd = Renderer.Graphics;
                // Waits for pending work before the old texture is disposed.
                Renderer.FlushCommandsAndWait(cl, true);
                TextureDescription description = new TextureDescription
                {
                    ArrayLayers = (uint) bios.Length,
                    Type = TextureType.Texture2D,
                    Depth = 1,
                    Format = PixelFormat.R8_G8_B8_A8_UNorm,
                    Width = res.X,
                    Height = res.Y,
                    MipLevels = RenderUtil.GetMipCount(res.X, res.Y, 1),
                    SampleCount = TextureSampleCount.Count1,
                    Usage = TextureUsage.Sampled | TextureUsage.Storage | TextureUsage.GenerateMipmaps
                };

                biomeTexture?.Dispose();
                biomeTexture = gd.ResourceFactory.CreateTexture(description);

                // Passing the list records the buffer uploads into it; the flush after it waits
                // for them before the resource set is rebuilt.
                UpdateBiomeDistributionSettings(cl);

                Renderer.FlushCommandsAndWait(cl, true);
                BiomeTextureSet?.Dispose();
                BiomeTextureSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(biomeInfoLayout, biomeTexture, biomeDataBuffer.DeviceBuffer));

                generatorData.Dirty();
            }

            // With more than one active biome, the distributions, jump-flood distance fields and
            // baked weights are computed; the bake uses the inverted buffer with its packed
            // indices.
            if (bios.Length > 1)
            {
                BiomeSettings.RootBiome.GenerateBiomeDistribution(cl, null);
                jumpFloodBiomePipeline.GenerateDistanceFields(cl, biomeTexture);
                biomeBakePipeline.BakeBiomeWeights(cl, biomeTexture, biomeDataInvertedBuffer);
            }
            else
            {
                cl.ClearTexture(biomeTexture, RgbaFloat.White); //we put the white here to have the biomes render (it's white)
            }

            // Barriers order the compute writes before mip generation, and mip generation before
            // later compute reads and writes.
            cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
            cl.GenerateMipmaps(biomeTexture);
            cl.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.ComputeShader);

            cl.End();
            Renderer.Graphics.SubmitCommands(cl);
        }

        /// <summary>
        /// Per-biome values uploaded to the GPU: a 16-byte color followed by four 4-byte fields, 32
        /// bytes in all, in this field order.
        /// </summary>
        public struct BiomeData
        {
            public Vector4 Color;
            public float Start;
            public float Size;
            public uint Operation;
            /// <summary>
            /// Bit 0 holds the inherit flag; in the inverted buffer the bits above also carry
            /// BiomeIndex.
            /// </summary>
            public uint InheritFilters;
        }
    }
}
