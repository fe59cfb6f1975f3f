/*
 * Records GPU compute passes that build a biome's base height shape during stepwise terrain
 * generation. The constructor builds a basic pipeline, a custom-map pipeline and one pipeline per
 * BaseShapeFilter subclass, plus a 256-byte constant buffer that the filter pipelines read at set
 * 2. GenerateTexture runs a biome's filter at its start step and copies the result into a new
 * texture. Process records the start-step pass into the caller's command list, and DoUpscaling
 * records basic-pipeline passes for the steps after it. All three write the same GeneratorData
 * constant fields before uploading them, so each call overwrites what the previous call left
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Discovery;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Filter.Base;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using Veldrid;

namespace WorldCreator3.Generating;

public class BaseShapeGenerator : IDisposable
{
    /// <summary>
    /// Uses 32×32×1 thread groups and two resource layouts (generator data and biome info), so only
    /// sets 0 and 1 are bound when it runs alone.
    /// </summary>
    private readonly ManagedComputePipeline basicBaseShapeGeneratorPipeline;
    /// <summary>
    /// Adds a third layout holding one read-only texture named "TexInput", which Process fills from
    /// the custom shape's map or resource set.
    /// </summary>
    private readonly ManagedComputePipeline customBaseShapeGeneratorPipeline;
    /// <summary>
    /// Shared by every filter pipeline: each BaseShape writes its own parameters here through
    /// WriteConstants just before its dispatch.
    /// </summary>
    private readonly ManagedConstantBuffer BaseShapeConstants;
    /// <summary>
    /// Keyed by the concrete BaseShapeFilter subclass and looked up with biome.BaseShape.GetType(),
    /// so a shape type not found at construction throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<Type, ManagedComputePipeline> basePipelines;
    /// <summary>
    /// Pairs the constant buffer with layout 2 of the first filter pipeline and is bound at set 2
    /// for whichever filter pipeline runs.
    /// </summary>
    private ResourceSet BaseShapeResources;

    public ResourceSet BaseShapeResourceSet => BaseShapeResources;

    public ManagedConstantBuffer BaseShapeConstantBuffer => BaseShapeConstants;

    public BaseShapeGenerator(GeneratorData generatorData)
    {
        basePipelines = new Dictionary<Type, ManagedComputePipeline>();

        GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
        BaseShapeConstants = new();
        // Writes 256 zero bytes before DeviceBuffer is used to build the resource set further
        // down.
        BaseShapeConstants.Update(new byte[256], null);

        basicBaseShapeGeneratorPipeline = new();
        // Dispatch counts below divide the processed width and height by these group sizes.
        basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeX = 32;
        basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeY = 32;
        basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeZ = 1;
        basicBaseShapeGeneratorPipeline.Description.ResourceLayouts = new ResourceLayout[]
        {
            generatorData.ResourceLayout,
            WorldCreator.Generator.BiomeInfoLayout
        };

        // Each subclass is created through its parameterless constructor and asked for its own
        // pipeline built against the generator's resource layout.
        foreach (Type t in TypeExtensions.GetSubclasses(typeof(BaseShapeFilter)))
            basePipelines.Add(t, ((BaseShapeFilter)Activator.CreateInstance(t))?.CreatePipeline(generatorData));

        // First() throws if no filter subclass exists, and the filter pipelines must declare at
        // least three resource layouts for index 2 to exist.
        BaseShapeResources = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
            basePipelines.First().Value.Description.ResourceLayouts[2],
            BaseShapeConstants.DeviceBuffer));

        customBaseShapeGeneratorPipeline = new();
        // Takes over the basic description, including the 32×32×1 group size, before the layout
        // list is replaced with one that has a third entry.
        customBaseShapeGeneratorPipeline.Description = basicBaseShapeGeneratorPipeline.Description;
        customBaseShapeGeneratorPipeline.Description.ResourceLayouts = new ResourceLayout[]
        {
            generatorData.ResourceLayout,
            WorldCreator.Generator.BiomeInfoLayout,
            graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("TexInput", ResourceKind.TextureReadOnly, ShaderStages.Compute))),
        };

        // Each shader is loaded for a one-element pipeline array, from a path under DataPath built
        // with backslash separators.
        ResourceHelper.LoadCompilableComputeShader(WorldCreator.DataPath + "BaseShape\\BaseShape.comp", new ManagedComputePipeline[] { basicBaseShapeGeneratorPipeline });
        ResourceHelper.LoadCompilableComputeShader(WorldCreator.DataPath + "BaseShape\\CustomBaseShape.comp", new ManagedComputePipeline[] { customBaseShapeGeneratorPipeline });
    }

    /// <summary>
    /// Throws KeyNotFoundException for a type that was not among the BaseShapeFilter subclasses
    /// found at construction.
    /// </summary>
    public ManagedComputePipeline GetComputePipeline(Type t)
    {
        return basePipelines[t];
    }

    public void Begin(GeneratorData data)
    {
        // 1 << 1 gives a StartValue of 2, the value that step index 1 would produce.
        data.ConstantBuffer.Data.StartValue = 1u << 1;
    }

    /// <summary>
    /// Records one dispatch of the biome's filter pipeline at the biome's start step into cl. The
    /// returned texture receives a copy of the top-left stepSize×stepSize region of data.Texture1
    /// once cl executes. It is created here and is not tracked by this class.
    /// </summary>
    public Texture GenerateTexture(GeneratorData data, CommandList cl, Biome biome)
    {
        data.ConstantBuffer.Data.Cluster = biome.Cluster;
        data.ConstantBuffer.Data.Seed = biome.Seed + WorldCreator.Properties.TerrainBase.Seed;
        data.ConstantBuffer.Data.BiomeSeed = biome.BiomeSeed;
        data.ConstantBuffer.Data.Cutoff = new StoreVector2<float>(biome.Cutoff.Min, biome.Cutoff.Max);
        data.ConstantBuffer.Data.BaseShapeOperation = 255u;
        // StepIndex stays in data after this call returns, and DoUpscaling and Process compare
        // against it.
        data.StepIndex = biome.GetStartStep();


        TerrainBase terrainBase = WorldCreator.Properties.TerrainBase;

        data.ConstantBuffer.Data.StartValue = 1u << data.StepIndex;

        data.ConstantBuffer.Data.LevelStrength = biome.BaseShape.Strength;

        // Example: StepIndex 4 gives stepSize 16 and StartValue 16.
        int stepSize = 1 << data.StepIndex;
        int rootStepCount = terrainBase.StepCount;
        int stepCount = rootStepCount - data.StepIndex;

        // Example: resolution X 4096, StepCount 8 and StepIndex 4 give stepCount 4, so width =
        // 4096 >> 4 = 256. The shift happens on the integer, so low bits are dropped before the
        // value becomes a float.
        float width = terrainBase.GetGeneratorTerrainResolution().X >> stepCount;
        float height = terrainBase.GetGeneratorTerrainResolution().Y >> stepCount;

        data.ConstantBuffer.Data.Size = new StoreVector2<uint>((uint)width, (uint)height);
        data.ConstantBuffer.Data.TextureSize = new StoreVector2<uint>(data.Texture0.Width, data.Texture0.Height);
        data.ConstantBuffer.Data.NoiseHeight = new StoreVector2<float>(biome.BaseShape.NoiseHeight.Min / terrainBase.GetHeightScale(), biome.BaseShape.NoiseHeight.Max / terrainBase.GetHeightScale());
        // The area starts at the origin and covers the whole width × height processed at this
        // step.
        data.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, (int)data.ConstantBuffer.Data.Size.X, (int)data.ConstantBuffer.Data.Size.Y);
        data.ConstantBuffer.Data.StepSize = (uint)stepSize;

        if (biome.BaseShape is BaseShapeClassic bbs)
        {
            // The classic shape uses its own seed and offsets instead of the biome's; the offsets
            // are scaled by stepSize.
            data.ConstantBuffer.Data.Seed = bbs.Seed + WorldCreator.Properties.TerrainBase.Seed;
            data.ConstantBuffer.Data.RandOffset = new System.Numerics.Vector2(bbs.OffsetX * stepSize, bbs.OffsetZ * stepSize);
        }
        else
        {
            data.ConstantBuffer.Data.RandOffset = new System.Numerics.Vector2(biome.OffsetX * stepSize, biome.OffsetZ * stepSize);
        }
        // Example: height scale 1000, base width 1024 and stepSize 16 give 1000 / (1024 / 16) =
        // 15.625.
        data.ConstantBuffer.Data.AngleHeightMul = WorldCreator.Properties.TerrainBase.GetHeightScale() / (WorldCreator.Properties.TerrainBase.GetBaseWidth() / stepSize);
        data.ConstantBuffer.Data.TerrainScale = new StoreVector2<float>(WorldCreator.Properties.TerrainBase.GetBaseWidth(), WorldCreator.Properties.TerrainBase.GetHeightScale());
        data.ConstantBuffer.Data.BiomeIndex = (uint)biome.BiomeIndex;
        // Counts the active biomes from this index onward; for example, 5 active biomes and index
        // 2 give 3.
        data.ConstantBuffer.Data.SubBiomeCount = (uint)(WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomeCount() - biome.BiomeIndex);
        data.ConstantBuffer.Data.FirstStep = 1;
        data.ConstantBuffer.Data.CustomBaseShapeScale = biome.CustomBaseShape.HeightScale;

        // Extra map scaling applies only when UseMap is set and a map texture exists; the scale is
        // then multiplied by biome.Map.HeightScale.
        bool useMapTexture = biome.CustomBaseShape.UseMap && biome.CustomBaseShape.MapTexture != null;
        if (useMapTexture)
        {
            data.ConstantBuffer.Data.CustomBaseShapeScale *= biome.Map.HeightScale;
        }


        GraphicsDevice graphics = WorldCreator.Renderer.Graphics;

        biome.CustomBaseShape.Update(cl, false);

        // Records the upload into cl ahead of the dispatch, so every field must already be set by
        // this point. A change made after this line is not seen by this pass.
        data.ConstantBuffer.Update(cl);

        ManagedComputePipeline p;

        p = basePipelines[biome.BaseShape.GetType()];
        // Filter-specific constants go into the shared buffer that set 2 exposes to the filter
        // pipeline.
        biome.BaseShape.WriteConstants(BaseShapeConstants, cl, biome);

        cl.SetPipeline((Pipeline)p);
        cl.SetComputeResourceSet(0, data.ResourceSet);
        cl.SetComputeResourceSet(1, WorldCreator.Generator.BiomeTextureSet);
        cl.SetComputeResourceSet(2, BaseShapeResources);

        // Float division keeps the remainder before Ceiling, so a partial group still runs: width
        // 100 gives ceil(100 / 32) = 4 groups, while width 256 gives 8.
        cl.Dispatch((uint)Math.Ceiling((width / p.Description.ThreadGroupSizeX)), (uint)Math.Ceiling(height / p.Description.ThreadGroupSizeY), 1);

        // Sized stepSize × stepSize, which is not the width × height region processed above.
        Texture tex = graphics.ResourceFactory.CreateTexture(new TextureDescription((uint)stepSize, (uint)stepSize, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled, TextureType.Texture2D));
        // Makes the compute shader's writes visible to the transfer copy that follows.
        cl.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.TransferRead | Vulkan.VkAccessFlags.TransferWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.Transfer);
        // Copies mip 0, layer 0 from the origin of Texture1 into the origin of the new texture.
        cl.CopyTexture(
            data.Texture1, 0, 0, 0, 0, 0,
            tex, 0, 0, 0, 0, 0,
            tex.Width, tex.Height, 1, 1);
        // Orders the copy's writes before later transfer reads of the new texture.
        cl.Barrier(Vulkan.VkAccessFlags.TransferWrite, Vulkan.VkAccessFlags.TransferRead, Vulkan.VkPipelineStageFlags.Transfer, Vulkan.VkPipelineStageFlags.Transfer);

        return tex;
    }


    /// <summary>
    /// Returns false and records nothing when the operation is None or StepIndex has not passed the
    /// start step. The start step is the custom shape's Subdivision when it is visible, otherwise
    /// GetStartStep. Otherwise it records one basic-pipeline dispatch and a compute-to-compute
    /// barrier into data.CommandList and returns true. The five fields set before the step check
    /// stay written even on a false return.
    /// </summary>
    public bool DoUpscaling(GeneratorData data, Biome biome)
    {
        if (biome.Operation == BaseShapeOperation.None) return false;

        data.ConstantBuffer.Data.Cluster = biome.Cluster;
        data.ConstantBuffer.Data.Seed = biome.Seed + WorldCreator.Properties.TerrainBase.Seed;
        data.ConstantBuffer.Data.BiomeSeed = biome.BiomeSeed;
        data.ConstantBuffer.Data.Cutoff = new StoreVector2<float>(biome.Cutoff.Min, biome.Cutoff.Max);
        data.ConstantBuffer.Data.BaseShapeOperation = (uint)biome.Operation;

        if (biome.CustomBaseShape.IsVisible())
        {
            // Example: with Subdivision 3, StepIndex 2 or 3 returns false and StepIndex 4
            // proceeds.
            if (data.StepIndex < biome.CustomBaseShape.Subdivision) return false;
            if (data.StepIndex == biome.CustomBaseShape.Subdivision) return false;
        }
        else
        {
            if (data.StepIndex < biome.GetStartStep()) return false;
            if (data.StepIndex == biome.GetStartStep()) return false;
        }


        TerrainBase terrainBase = WorldCreator.Properties.TerrainBase;

        data.ConstantBuffer.Data.StartValue = data.ConstantBuffer.Data.StartValue = 1u << data.StepIndex;

        float baseValue = 1.0f;
        // LevelStep is read at StepIndex − 1 and scaled by 0.01, so an entry of 50 gives a
        // LevelStrength of 0.5.
        float power = biome.LevelStep[data.StepIndex - 1];
        data.ConstantBuffer.Data.LevelStrength = power * 0.01f;

        data.ConstantBuffer.Data.Roughness = data.ConstantBuffer.Data.LevelStrength * biome.GeneralStrength;

        for (int i = 0; i <= data.StepIndex; i++)
        {
            data.ConstantBuffer.Data.Roughness *= MathF.Sqrt(baseValue);
        }

        float factor = terrainBase.PrecisionToFactor(terrainBase.Precision);

        // The step size comes from data.StepSize, not from StepIndex, so the caller must keep the
        // two consistent.
        int stepSize = data.StepSize;
        int rootStepCount = terrainBase.StepCount;
        int stepCount = rootStepCount - data.StepIndex;

        float width = terrainBase.GetGeneratorTerrainResolution().X >> stepCount;
        float height = terrainBase.GetGeneratorTerrainResolution().Y >> stepCount;

        data.ConstantBuffer.Data.Size = new StoreVector2<uint>((uint)width, (uint)height);
        data.ConstantBuffer.Data.TextureSize = new StoreVector2<uint>(data.Texture0.Width, data.Texture0.Height);
        data.ConstantBuffer.Data.NoiseHeight = new StoreVector2<float>(biome.BaseShape.NoiseHeight.Min / terrainBase.GetHeightScale(), biome.BaseShape.NoiseHeight.Max / terrainBase.GetHeightScale());
        data.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, (int)data.ConstantBuffer.Data.Size.X, (int)data.ConstantBuffer.Data.Size.Y);
        data.ConstantBuffer.Data.StepSize = (uint)stepSize;
        data.ConstantBuffer.Data.RandOffset = new System.Numerics.Vector2(biome.OffsetX * data.StepSize, biome.OffsetZ * data.StepSize);
        data.ConstantBuffer.Data.AngleHeightMul = WorldCreator.Properties.TerrainBase.GetHeightScale() / (WorldCreator.Properties.TerrainBase.GetBaseWidth() / data.StepSize);
        data.ConstantBuffer.Data.TerrainScale = new StoreVector2<float>(WorldCreator.Properties.TerrainBase.GetBaseWidth(), WorldCreator.Properties.TerrainBase.GetHeightScale());
        data.ConstantBuffer.Data.BiomeIndex = (uint)biome.BiomeIndex;
        data.ConstantBuffer.Data.SubBiomeCount = (uint)(WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomeCount() - biome.BiomeIndex);
        // FirstStep is 0 only here; GenerateTexture and Process set it to 1.
        data.ConstantBuffer.Data.FirstStep = 0;
        data.ConstantBuffer.Data.CustomBaseShapeScale = biome.CustomBaseShape.HeightScale;

        biome.CustomBaseShape.Update(data.CommandList, false);

        data.ConstantBuffer.Update(data.CommandList);
        // Only sets 0 and 1 are bound because the basic pipeline declares two layouts.
        data.CommandList.SetPipeline(basicBaseShapeGeneratorPipeline.Pipeline);
        data.CommandList.SetComputeResourceSet(0, data.ResourceSet);
        data.CommandList.SetComputeResourceSet(1, WorldCreator.Generator.BiomeTextureSet);
        data.CommandList.Dispatch((uint)Math.Ceiling(width / basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeX), (uint)Math.Ceiling(height / basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeY), 1);
        // Lets the next compute pass read and write what this dispatch wrote.
        data.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
        return true;
    }

    /// <summary>
    /// Runs only when StepIndex equals the start step (Subdivision for a visible custom shape,
    /// otherwise GetStartStep), and returns false otherwise or when the operation is None. It
    /// records either a custom-shape pass or the biome's filter pass into data.CommandList,
    /// followed by a barrier.
    /// </summary>
    public bool Process(GeneratorData data, Biome biome)
    {
        if (biome.Operation == BaseShapeOperation.None) return false;

        data.ConstantBuffer.Data.Cluster = biome.Cluster;
        data.ConstantBuffer.Data.Seed = biome.Seed + WorldCreator.Properties.TerrainBase.Seed;
        data.ConstantBuffer.Data.BiomeSeed = biome.BiomeSeed;
        data.ConstantBuffer.Data.Cutoff = new StoreVector2<float>(biome.Cutoff.Min, biome.Cutoff.Max);
        data.ConstantBuffer.Data.BaseShapeOperation = (uint)biome.Operation;

        if (biome.CustomBaseShape.IsVisible())
        {
            // Example: with Subdivision 3, only StepIndex 3 runs here; DoUpscaling handles the
            // steps after it.
            if (data.StepIndex != biome.CustomBaseShape.Subdivision) return false;
        }
        else
        {
            if (data.StepIndex != biome.GetStartStep()) return false;
        }

        TerrainBase terrainBase = WorldCreator.Properties.TerrainBase;

        data.ConstantBuffer.Data.StartValue = data.ConstantBuffer.Data.StartValue = 1u << data.StepIndex;

        float baseValue = 1.0f;
        // The LevelStrength set from LevelStep is replaced by BaseShape.Strength further down, so
        // the LevelStep entry only feeds Roughness.
        float power = biome.LevelStep[data.StepIndex - 1];
        data.ConstantBuffer.Data.LevelStrength = power * 0.01f;

        data.ConstantBuffer.Data.Roughness = data.ConstantBuffer.Data.LevelStrength * biome.GeneralStrength;

        for (int i = 0; i <= data.StepIndex; i++)
        {
            data.ConstantBuffer.Data.Roughness *= MathF.Sqrt(baseValue);
        }

        float factor = terrainBase.PrecisionToFactor(terrainBase.Precision);

        int stepSize = data.StepSize;
        int rootStepCount = terrainBase.StepCount;
        int stepCount = rootStepCount - data.StepIndex;

        float width = terrainBase.GetGeneratorTerrainResolution().X >> stepCount;
        float height = terrainBase.GetGeneratorTerrainResolution().Y >> stepCount;

        data.ConstantBuffer.Data.Size = new StoreVector2<uint>((uint)width, (uint)height);
        data.ConstantBuffer.Data.TextureSize = new StoreVector2<uint>(data.Texture0.Width, data.Texture0.Height);
        data.ConstantBuffer.Data.NoiseHeight = new StoreVector2<float>(biome.BaseShape.NoiseHeight.Min / terrainBase.GetHeightScale(), biome.BaseShape.NoiseHeight.Max / terrainBase.GetHeightScale());
        data.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, (int)data.ConstantBuffer.Data.Size.X, (int)data.ConstantBuffer.Data.Size.Y);
        data.ConstantBuffer.Data.StepSize = (uint)stepSize;
        data.ConstantBuffer.Data.RandOffset = new System.Numerics.Vector2(biome.OffsetX * data.StepSize, biome.OffsetZ * data.StepSize);
        data.ConstantBuffer.Data.AngleHeightMul = WorldCreator.Properties.TerrainBase.GetHeightScale() / (WorldCreator.Properties.TerrainBase.GetBaseWidth() / data.StepSize);
        data.ConstantBuffer.Data.TerrainScale = new StoreVector2<float>(WorldCreator.Properties.TerrainBase.GetBaseWidth(), WorldCreator.Properties.TerrainBase.GetHeightScale());
        data.ConstantBuffer.Data.BiomeIndex = (uint)biome.BiomeIndex;
        data.ConstantBuffer.Data.SubBiomeCount = (uint)(WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomeCount() - biome.BiomeIndex);
        data.ConstantBuffer.Data.FirstStep = 1;
        data.ConstantBuffer.Data.CustomBaseShapeScale = biome.CustomBaseShape.HeightScale;


        data.ConstantBuffer.Data.LevelStrength = biome.BaseShape.Strength;

        // A classic shape takes its own seed and offsets in place of the biome's, with the offsets
        // scaled by the step size.
        if (biome.BaseShape is BaseShapeClassic bbs)
        {
            data.ConstantBuffer.Data.Seed = bbs.Seed + WorldCreator.Properties.TerrainBase.Seed;
            data.ConstantBuffer.Data.RandOffset = new System.Numerics.Vector2(bbs.OffsetX * data.StepSize, bbs.OffsetZ * data.StepSize);
        }

        bool useMapTexture = biome.CustomBaseShape.UseMap && biome.CustomBaseShape.MapTexture != null;
        if (useMapTexture)
        {
            data.ConstantBuffer.Data.CustomBaseShapeScale *= biome.Map.HeightScale;
           
        }

        GraphicsDevice graphics = WorldCreator.Renderer.Graphics;

        biome.CustomBaseShape.Update(data.CommandList, false);

        data.ConstantBuffer.Update(data.CommandList);

        // The custom pipeline is chosen whenever the custom shape is visible, with or without a
        // map texture.
        if (biome.CustomBaseShape.IsVisible())
            data.CommandList.SetPipeline(customBaseShapeGeneratorPipeline.Pipeline);
        else
            data.CommandList.SetPipeline(basicBaseShapeGeneratorPipeline.Pipeline);

        data.CommandList.SetComputeResourceSet(0, data.ResourceSet);
        data.CommandList.SetComputeResourceSet(1, WorldCreator.Generator.BiomeTextureSet);

        // For the custom pipeline, set 2 holds either a resource set created on each call from the
        // map texture or the custom shape's own resource set.
        if (biome.CustomBaseShape.IsVisible())
        {
            if (useMapTexture)
            {
                data.CommandList.SetComputeResourceSet(2, graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    customBaseShapeGeneratorPipeline.Description.ResourceLayouts[2],
                    biome.CustomBaseShape.MapTexture)));
            }
            else
                data.CommandList.SetComputeResourceSet(2, biome.CustomBaseShape.ResourceSet);
        }

        // Without a visible custom shape, the filter pipeline replaces the basic one set above,
        // and sets 0 to 2 are rebound, with set 2 holding the shared constant buffer.
        if (!biome.CustomBaseShape.IsVisible() && biome.BaseShape != null)
        {
            ManagedComputePipeline p;

            p = basePipelines[biome.BaseShape.GetType()];
            biome.BaseShape.WriteConstants(BaseShapeConstants, data.CommandList, biome);

            data.CommandList.SetPipeline((Pipeline)p);
            data.CommandList.SetComputeResourceSet(0, data.ResourceSet);
            data.CommandList.SetComputeResourceSet(1, WorldCreator.Generator.BiomeTextureSet);
            data.CommandList.SetComputeResourceSet(2, BaseShapeResources);

            data.CommandList.Dispatch((uint)Math.Ceiling((width / p.Description.ThreadGroupSizeX)), (uint)Math.Ceiling(height / p.Description.ThreadGroupSizeY), 1);
        }
        else
        {
            // The custom path and the null-BaseShape path use the basic description's group sizes,
            // which the custom pipeline also carries.
            data.CommandList.Dispatch((uint)Math.Ceiling((width / basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeX)), (uint)Math.Ceiling(height / basicBaseShapeGeneratorPipeline.Description.ThreadGroupSizeY), 1);
        }
        // Lets the following compute pass read and write this dispatch's output.
        data.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
        return true;
    }   

    public void Dispose()
    {
    }
}
