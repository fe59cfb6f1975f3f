/*
 * Builds a grid that assigns a child index to each cell of one biome, uploads it as an 8-bit
 * texture, and runs a compute shader over the full terrain resolution. The shader reads that grid,
 * a noise texture and shared biome data. GenerateDistribution is the entry point and sets up its
 * pipeline lazily on first use. It turns the children's percentages into a distribution and fills
 * biomeMap through weighted nearest-seed placement. For a biome that has a parent, seeds are
 * placed only in cells that the parent's generator assigned to it, so the parent's biomeMap must
 * already be filled. The grid then goes to the GPU through a staging texture, followed by the
 * settings and the dispatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dispatch;
using Veldrid;
using Vulkan;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Util;

namespace WorldCreator3.Generating.Biomes
{
    public class BiomeGenerator
    {
        /// <summary>
        /// One unsigned byte per grid cell, so the cast during upload keeps only the low 8 bits of
        /// each index.
        /// </summary>
        private Texture weights;
        /// <summary>
        /// CPU-writable copy with the same size and format, written by the CPU and then copied into
        /// weights.
        /// </summary>
        private Texture weightsStagingTex;
        private ManagedComputePipeline generatePipeline;
        private ManagedComputePipeline normalizeMap;

        private ShaderGenerator generateShader;
        private ShaderGenerator normalizeShader;

        private ManagedConstantBuffer<DistributionParameters> settingsBuffer;

        private ResourceSet resourceSet;

        private Sampler noiseSampler;
        private Texture noiseTexture;

        /// <summary>
        /// Uploaded as the "settings" uniform. WeightTextureDimensions holds the terrain resolution
        /// and NoiseTextureDimensions holds the grid resolution.
        /// </summary>
        private struct DistributionParameters
        {
            public StoreVector2<uint> WeightTextureDimensions;
            public StoreVector2<uint> NoiseTextureDimensions;
            public int ParentIndex;
            public uint BiomeCount;
            public uint BaseBiomeType;
            public float NoiseStrength;
            public float NoiseScale;
        }

        /// <summary>
        /// Position is in 0–1 uv space, and BiomeIndex indexes the distribution array.
        /// </summary>
        private struct SeedPoint
        {
            public Vector2 Position;
            public int BiomeIndex;
        }

        private bool isInitialized = false;

        /// <summary>
        /// resolution×resolution grid in row-major order (cell y*resolution+x); the generators of
        /// child biomes also read it.
        /// </summary>
        private int[] biomeMap;
        private int resolution;

        [System.ComponentModel.Localizable(false)]
        private void Initialize()
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;

            generatePipeline = new ManagedComputePipeline();
            generatePipeline.Description.ThreadGroupSizeX = 32;
            generatePipeline.Description.ThreadGroupSizeY = 32;
            generatePipeline.Description.ThreadGroupSizeZ = 1;
            // Set 0 holds this generator's own resources; set 1 is the shared biome layout, bound
            // to BiomeTextureSet at dispatch time.
            generatePipeline.Description.ResourceLayouts = new[]
            {
                gd.ResourceFactory.CreateResourceLayout(
                    new ResourceLayoutDescription(
                        new ResourceLayoutElementDescription("outWeight", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("outParent", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("noise", ResourceKind.Sampler, ShaderStages.Compute),
                        new ResourceLayoutElementDescription("settings", ResourceKind.UniformBuffer, ShaderStages.Compute))),
                WorldCreator.Generator.BiomeInfoLayout
            };

            string path = WorldCreator.DataPath + @"Generator/Heightmap/";

            settingsBuffer = new ManagedConstantBuffer<DistributionParameters>();
            generateShader = new ShaderGenerator(generatePipeline, path, "noise.comp");
            generateShader.SetTemplate(ResourceHelper.GetTextWatcher(path + "template/noise.comp"), true);

            generatePipeline.Rebuild();

            SamplerDescription samplerDesc = SamplerDescription.Linear;
            // Wrap addressing makes noise lookups repeat past the texture edges.
            samplerDesc.AddressModeU = samplerDesc.AddressModeV = SamplerAddressMode.Wrap;
            noiseSampler = gd.ResourceFactory.CreateSampler(samplerDesc);

            string noiseFile = WorldCreator.DataPath + WorldCreator.Properties.TerrainBase.RainFalloffNoiseFile;

            noiseTexture = WorldCreator.ContentManager.GetTexture(new AssetPath(noiseFile, true, null),
                false, false, PropertyChangedType.TextureSettingsChanged).GetTexture();

            isInitialized = true;
        }

        /// <summary>
        /// Fills every row with vertical stripes: column x takes the first i with x &lt;
        /// cumulative[i]*resolution. For {0.5,0.5} at resolution 4, the prefix sum is {0.5,1}, so
        /// columns 0–1 get 0 and columns 2–3 get 1. The caller's array is turned into its prefix
        /// sum in place.
        /// </summary>
        private void GenerateBiomeMap(float[] distribution)
        {
            float[] cumulativeDistribution = distribution;

            for (int i = 1; i < cumulativeDistribution.Length; i++)
                cumulativeDistribution[i] += cumulativeDistribution[i - 1];

            for (int y = 0; y < resolution; y++)
                for (int x = 0; x < resolution; x++)
                    for (int i = 0; i < cumulativeDistribution.Length; i++)
                        if (x < cumulativeDistribution[i] * resolution)
                        {
                            biomeMap[y * resolution + x] = i;
                            break;
                        }
        }

        private void GenerateBiomeMap(float[] distribution, Settings.Biome parent)
        {
            // Cloned because the per-entry shares are still needed later to scale seed distances.
            // The prefix sum turns {0.4,0.3,0.3} into {0.4,0.7,1.0}.
            float[] cumulativeDistribution = (float[])distribution.Clone();

            for (int i = 1; i < cumulativeDistribution.Length; i++)
                cumulativeDistribution[i] += cumulativeDistribution[i - 1];

            float parentsSubBiomesMultiplier = 1;

            Settings.Biome parentBiome = WorldCreator.Properties.BiomeSettings.RootBiome.GetParent(parent);
            BiomeGenerator parentsGenerator = parentBiome?.BiomeGenerator;

            // -1 when there is no parent; otherwise the value that marks this biome's cells in the
            // parent's map.
            int parentListToSearchIndex = parentBiome != null ? parentBiome.IndexOf(parent) + 1 : -1;

            List<int> indexList = null;
            if (parentBiome != null)
            {
                indexList = new List<int>();
                for (int i = 0; i < parentsGenerator.biomeMap.Length; i++)
                    if (parentsGenerator.biomeMap[i] == parentListToSearchIndex)
                        indexList.Add(i);

                parentsSubBiomesMultiplier = ((float)biomeMap.Length / indexList.Count);
            }

            // With a parent but no matching cells, the method returns and the freshly allocated
            // map stays all zeros.
            if (indexList?.Count == 0)
                return;

            // Seeded from BiomeSeed, so the same settings give the same layout.
            Random random = new Random((int)parent.BiomeSeed);

            //Generate biome centers
            int smallAxisAmount = cumulativeDistribution.Length + FloatExtensions.CeilInt(resolution * 0.5f * parent.Cluster);

            var centers = new SeedPoint[smallAxisAmount * smallAxisAmount];

            for (int i = 0; i < centers.Length; i++)
            {
                // At the root, seeds fall anywhere in [0,1)². Otherwise a random parent cell is
                // picked and jittered inside it, e.g. parent resolution 16 and index 35 give
                // ((3+r)/16,(2+r)/16).
                if (indexList == null)
                    centers[i].Position = new Vector2((float)random.NextDouble(), (float)random.NextDouble());
                else
                {
                    int index = indexList[random.Next(indexList.Count)];
                    centers[i].Position = new Vector2(index % parentsGenerator.resolution + (float)random.NextDouble(),
                        index / parentsGenerator.resolution + (float)random.NextDouble()) / parentsGenerator.resolution;
                }

                float random_value = (float)random.NextDouble();
                int bestDistribution = 0;

                // Picks the first entry whose cumulative value exceeds the random draw, with the
                // last entry as fallback. With {0.4,0.7,1.0} a draw of 0.5 gives 1.
                for (; bestDistribution < cumulativeDistribution.Length - 1; bestDistribution++)
                {
                    if (random_value < cumulativeDistribution[bestDistribution])
                    {
                        break;
                    }
                }

                centers[i].BiomeIndex = bestDistribution;
            }

            //Generate distribution maps based on positions and sizes of the centers
            Vector2 uv = default;

            for (int y = 0; y < resolution; y++)
            {
                // Divides by resolution-1 so the first and last pixels land exactly on 0 and 1.
                uv.Y = (float)y / (resolution - 1);

                for (int x = 0; x < resolution; x++)
                {
                    uv.X = (float)x / (resolution - 1);

                    float minDistance = float.MaxValue;
                    int biomeIndex = 0;

                    for (int i = 0; i < centers.Length; i++)
                    {
                        // Each distance is divided by the seed's own share, with a floor of 0.001,
                        // so larger shares claim more area. At distance 0.1, a 0.5 share scores
                        // 0.2 and a 0.25 share scores 0.4, so the 0.5 share wins.
                        float distance = Vector2.Distance(centers[i].Position, uv) / FloatExtensions.Max(distribution[centers[i].BiomeIndex], 0.001f);

                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            biomeIndex = centers[i].BiomeIndex;
                        }
                    }

                    biomeMap[y * resolution + x] = biomeIndex;
                }
            }
        }

        public void GenerateDistribution(CommandList cl, Settings.Biome biome)
        {
            // A biome with no children records nothing.
            if (biome.Count == 0)
                return;

            if (!isInitialized)
                Initialize();

            Settings.Biome[] biomes = biome.GetActiveBiomes().ToArray();
            int drawCount = biomes.Length;

            bool recreateResourceSet = false;

            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            StoreVector2<uint> texDimension = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();

            // The grid side comes from GridScale through InterpolateFrom between 4 and 128,
            // rounded down.
            resolution = FloatExtensions.FloorInt(FloatExtensions.InterpolateFrom(4, 128, biome.GridScale));
            biomeMap = new int[resolution * resolution];

            int[] distributionIndices = new int[drawCount];
            Random random = new Random(1352352);
            float sum = 0;
            float[] distribution = new float[distributionIndices.Length];

            // Only entries from index 1 on are summed, with percentages scaled from 0–100 to 0–1;
            // entry 0 gets the remainder below.
            for (int i = 1; i < biomes.Length; i++)
            {
                sum += biomes[i].BiomeDistribution.Percentage * 0.01f;
            }

            //Not yet distributed
            if (sum < 0.0001)
            {
                for (int i = 1; i < biomes.Length; i++)
                    distribution[i] = 0;

                distribution[0] = 1;
            }
            else
            {
                float sub_biomes_percentage = biome.SubBiomesPercentage * 0.01f;
                float total = 0;

                for (int i = 1; i < biomes.Length; i++)
                {
                    // Each child's share is normalised and then scaled by SubBiomesPercentage.
                    // Children at 30 and 10 with SubBiomesPercentage 50 give 0.375 and 0.125, and
                    // entry 0 gets 0.5.
                    distribution[i] = (biomes[i].BiomeDistribution.Percentage * 0.01f) / sum * sub_biomes_percentage;
                    total += distribution[i];
                }

                distribution[0] = 1 - sub_biomes_percentage;
            }

            GenerateBiomeMap(distribution, biome);

            // The textures are rebuilt only when the grid size changes; the staging copy uses the
            // same description apart from Usage.
            if (weights == null || weights.Width != resolution || weights.Height != resolution)
            {
                TextureDescription textureDescription = new TextureDescription
                {
                    Width = (uint)resolution,
                    Height = (uint)resolution,
                    ArrayLayers = 1,
                    Depth = 1,
                    Format = PixelFormat.R8_UInt,
                    MipLevels = 1,
                    SampleCount = TextureSampleCount.Count1,
                    Type = TextureType.Texture2D,
                    Usage = TextureUsage.Sampled | TextureUsage.Storage
                };

                // Finishes pending work before the old textures are disposed.
                WorldCreator.Renderer.FlushCommandsAndWait(cl);

                weights?.Dispose();
                weights = gd.ResourceFactory.CreateTexture(textureDescription);

                textureDescription.Usage = TextureUsage.Staging;

                weightsStagingTex?.Dispose();
                weightsStagingTex = gd.ResourceFactory.CreateTexture(textureDescription);

                recreateResourceSet = true;
            }

            // Finishes pending work, such as an earlier copy from the staging texture, before the
            // CPU overwrites it.
            WorldCreator.Renderer.FlushCommandsAndWait(cl);

            var result = WorldCreator.Renderer.Graphics.Map<byte>(weightsStagingTex, MapMode.Write);
            for (int i = 0; i < biomeMap.Length; i++)
                result[i] = (byte)biomeMap[i];

            WorldCreator.Renderer.Graphics.Unmap(weightsStagingTex);
            WorldCreator.Renderer.Graphics.WaitForIdle();

            // Orders the host write before the transfer that reads the staging texture.
            cl.Barrier(VkAccessFlags.HostWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite,
                       VkPipelineStageFlags.Host, VkPipelineStageFlags.Transfer);

            cl.CopyTexture(weightsStagingTex, weights);

            // Makes the copied grid visible to later shader reads and writes.
            cl.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderWrite | VkAccessFlags.ShaderRead,
                       VkPipelineStageFlags.Transfer, VkPipelineStageFlags.AllCommands);

            Settings.Biome parent = WorldCreator.Properties.BiomeSettings.RootBiome.GetParent(biome);

            settingsBuffer.Data.WeightTextureDimensions = new StoreVector2<uint>(texDimension.X, texDimension.Y);
            settingsBuffer.Data.NoiseTextureDimensions = new StoreVector2<uint>((uint)resolution, (uint)resolution);
            settingsBuffer.Data.NoiseScale = biome.NoiseScale;
            settingsBuffer.Data.NoiseStrength = biome.NoiseStrength;
            // The two branches differ only in ParentIndex: the biome's own BiomeIndex when it has
            // a parent, and -1 at the root.
            if (parent != null)
            {
                settingsBuffer.Data.BiomeCount = (uint)biome.Count;
                settingsBuffer.Data.ParentIndex = biome.BiomeIndex;
                settingsBuffer.Data.BaseBiomeType = (uint)biome[0].BiomeIndex;
            }
            else
            {
                settingsBuffer.Data.BiomeCount = (uint)biome.Count;
                settingsBuffer.Data.ParentIndex = -1;
                settingsBuffer.Data.BaseBiomeType = (uint)biome[0].BiomeIndex;
            }

            settingsBuffer.Update(cl);

            // Rebuilt only when the textures were replaced; the settings buffer, noise texture and
            // sampler stay the same across calls.
            if (recreateResourceSet)
            {
                resourceSet?.Dispose();
                resourceSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    generatePipeline.Description.ResourceLayouts[0], weights, noiseTexture, noiseSampler, settingsBuffer.DeviceBuffer));
            }

            cl.SetPipeline(generatePipeline.Pipeline);
            cl.SetComputeResourceSet(0, resourceSet);
            cl.SetComputeResourceSet(1, WorldCreator.Generator.BiomeTextureSet);
            // The dispatch covers the terrain resolution, not the grid resolution, in 32×32
            // groups.
            cl.Dispatch((uint)MathF.Ceiling((float)texDimension.X / generatePipeline.Description.ThreadGroupSizeX),
                (uint)MathF.Ceiling((float)texDimension.Y / generatePipeline.Description.ThreadGroupSizeY), 1);

            // Makes this pass's writes visible to later commands.
            cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderWrite | VkAccessFlags.ShaderRead,
                       VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.AllCommands);
        }

        /// <summary>
        /// noiseTexture is not released here; it comes from the content manager.
        /// </summary>
        public void Dispose()
        {
            settingsBuffer?.Dispose();

            weightsStagingTex?.Dispose();
            weights?.Dispose();
            normalizeMap?.Dispose();
            normalizeShader?.Dispose();

            generatePipeline?.Dispose();
            resourceSet?.Dispose();
            noiseSampler?.Dispose();

            generateShader?.Dispose();
        }
    }
}
