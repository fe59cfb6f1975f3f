/*
 * Base class for the base shape filters. It holds the shared settings, combines seeds, and builds
 * a compute pipeline whose shader file each subclass chooses through ShaderName. Subclasses
 * implement WriteConstants to upload their own constant struct, matching the FilterData uniform
 * buffer declared by the pipeline's third resource layout.
 */
using Controls.Ranges;
using Controls.Sections;
using StringExtensions;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;

namespace WorldCreator3.Generating.Filter.Base;

public abstract class BaseShapeFilter
{
    protected abstract string ShaderName { get; }

    [RangeSliderControl(0f, 1f, false, "Strength", PropertyChangedType.BaseShapeChanged)]
    public float Strength { get; set; } = 1f;

    [RangeSliderControl(1f, 12f, false, "StartLevel", PropertyChangedType.BaseShapeChanged)]
    public int StartLevel { get; set; } = 1;

    [SeparatorControl("Seed", PropertyChangedType.BaseShapeChanged)]
    public uint Seed { get; set; }

    [RangeControl(-1000f, 1000f, "NoiseHeight", PropertyChangedType.BaseShapeChanged, false)]
    public RangeF NoiseHeight { get; set; }

    public abstract void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b);

    public ManagedComputePipeline CreatePipeline(GeneratorData generatorData)
    {
        GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
        ManagedComputePipeline managedComputePipeline = new ManagedComputePipeline();
        managedComputePipeline.Description.ThreadGroupSizeX = 8u;
        managedComputePipeline.Description.ThreadGroupSizeY = 8u;
        managedComputePipeline.Description.ThreadGroupSizeZ = 1u;
        // Array order sets the resource set indices 0, 1 and 2, which places the FilterData
        // uniform buffer at set 2.
        managedComputePipeline.Description.ResourceLayouts = new ResourceLayout[3]
        {
            generatorData.ResourceLayout,
            WorldCreator.Generator.BiomeInfoLayout,
            graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription("FilterData", ResourceKind.UniformBuffer, ShaderStages.Compute)))
        };
        // For example, a ShaderName of "cliff" loads DataPath + "Shader/BaseShape/cliff.comp".
        ResourceHelper.LoadCompilableComputeShader(WorldCreator.DataPath + "Shader/BaseShape/" + ShaderName + ".comp", new ManagedComputePipeline[1] { managedComputePipeline });
        return managedComputePipeline;
    }

    protected uint GetFinalSeed(Biome b)
    {
        // XOR of the filter, biome and terrain seeds, so 5 ^ 3 ^ 1 = 7. Equal filter and biome
        // seeds cancel each other, leaving only the terrain seed.
        return Seed ^ b.Seed ^ WorldCreator.Properties.TerrainBase.Seed;
    }

    public override string ToString()
    {
        // BaseShapeCliff becomes "Cliff" before the separator insertion.
        return StringHelpers.InsertSeparatorBeforeUpper(GetType().Name.Replace("BaseShape", ""));
    }
}
