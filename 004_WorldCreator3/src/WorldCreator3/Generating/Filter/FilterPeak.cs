/*
 * Applies a two-pass compute filter to one generator step. Begin fills one parameter block from
 * the sliders, the general strength and the step's level, then copies it to both pipelines.
 * Process measures the current heightmap's range with the shared MinMaxPipeline and feeds that
 * single min-max texel to the first pass. It then runs a jump-flood distance-field pass on
 * TextureTmp, then the second pass with the same bindings. Initialize must run before Begin, and
 * Begin before Process.
 */
using System.Numerics;
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Biomes;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using static WorldCreator3.WorldCreator;

namespace WorldCreator3.Generating.Filter;

[WorldCreator3.Settings.Attributes.Filter(FilterCategory.Ridged, false, false)]
internal class FilterPeak : FilterBase
{
    /// <summary>
    /// Shared generator objects: Process points MinMaxPipeline at its own temporary texture, then
    /// points it back at FinalHeightMap before returning.
    /// </summary>
    private static MinMaxPipeline MinMaxPipeline => WorldCreator.Generator.MinMaxPipeline;
    private static Texture FinalHeightMap => WorldCreator.Generator.FinalHeightMap;

    private BufferedPipeline<PeakParameters> pipeline;

    /// <summary>
    /// Second pass, built from the shader named FilterSapper and dispatched after the jump-flood
    /// step.
    /// </summary>
    private BufferedPipeline<PeakParameters> pipelineFinal;
    
    private readonly JumpFloodPipeline jumpFloodPipeline = new();

    [RangeSliderControl(0f, 80f, false, "Steepness",
        PropertyChangedType.FilterChanged)]
    public float Steepness { get; set; } = 15f;

    [RangeSliderControl(0f, 1f, false, "Distortion",
        PropertyChangedType.FilterChanged)]
    public float Distortion { get; set; } = 0.8f;

    public override void Initialize()
    {
        // Both pipelines take the min-max texture and its sampler as extra bindings in this order,
        // and UpdateResources in Process supplies them in the same order.
        var layout = new[]
        {
            new ResourceLayoutElementDescription("texMinMax",
                ResourceKind.TextureReadOnly,
                ShaderStages.Compute,
                ResourceLayoutElementOptions.DynamicBinding),
            new ResourceLayoutElementDescription("SamplerMinMax",
                ResourceKind.Sampler,
                ShaderStages.Compute,
                ResourceLayoutElementOptions.DynamicBinding)
        };

        pipeline = new BufferedPipeline<PeakParameters>("FilterPeak");
        pipelineFinal = new BufferedPipeline<PeakParameters>("FilterSapper");
        pipeline.BuildPipeline(layout);
        pipelineFinal.BuildPipeline(layout);
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);

        // Two percentages multiplied, e.g. GeneralStrength 100 and LevelStep 50 give 1 * 0.5 =
        // 0.5.
        pipeline.DataBuffer.Data.PeakStrength =
            GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
        // The 0–80 slider maps to 0–0.8, so the default 15 gives 0.15.
        pipeline.DataBuffer.Data.SteepnessFactor = Steepness / 100f;
        pipeline.DataBuffer.Data.DistortionAmount = Distortion; // 0 - 1

        // PeakParameters is a struct, so this copies the values, and later edits to one pipeline's
        // data do not reach the other.
        pipelineFinal.DataBuffer.Data = pipeline.DataBuffer.Data;
    }

    public override IEnumerable<float> Process()
    {
        Renderer.FlushCommandsAndWait(generatorData.CommandList, true, false);
        var stepSize = (uint)generatorData.StepSize;
        // One texel holding two floats, which receives the min-max result.
        var minMaxTmp =
            Renderer.Graphics.ResourceFactory.CreateTexture(
                new TextureDescription(1, 1, 1, 1, 1,
                    PixelFormat.R32_G32_Float, TextureUsage.Sampled,
                    TextureType.Texture2D));
        var outputMinMax =
            Renderer.Graphics.ResourceFactory.CreateTexture(
                new TextureDescription(stepSize, stepSize, 1, 1, 1,
                    PixelFormat.R32_Float, TextureUsage.Sampled,
                    TextureType.Texture2D));
        
        // This copy gives MinMaxPipeline its own stepSize × stepSize source instead of Texture0.
        generatorData.CommandList.CopyTexture(
            generatorData.Texture0, 0, 0, 0, 0, 0,
            outputMinMax, 0, 0,
            0, 0, 0, stepSize, stepSize, 1, 1);

        MinMaxPipeline.Rebuild(outputMinMax);
        MinMaxPipeline.Update(generatorData.CommandList, null);
        // Copies one texel from the last mip level of the min-max result into minMaxTmp.
        generatorData.CommandList.CopyTexture(
            MinMaxPipeline.MinMaxRealTexture, 0, 0, 0,
            MinMaxPipeline.MinMaxRealTexture.MipLevels - 1, 0, minMaxTmp, 0, 0, 0,
            0, 0, 1, 1, 1, 1);
        
        pipeline.UpdateResources(new BindableResource[] { minMaxTmp, Renderer.Graphics.PointSampler });
        pipeline.Dispatch(generatorData, null);
        
        jumpFloodPipeline.GenerateDistanceFields(generatorData,
            generatorData.TextureTmp);

        pipelineFinal.UpdateResources(new BindableResource[] { minMaxTmp, Renderer.Graphics.PointSampler });
        pipelineFinal.Dispatch(generatorData, null);
                
        // Comes before the MinMaxPipeline rebind and the disposals below, which release textures
        // that the recorded copies and dispatches read.
        Renderer.FlushCommandsAndWait(generatorData.CommandList, true, false);

        MinMaxPipeline.Rebuild(FinalHeightMap);
        minMaxTmp.Dispose();
        outputMinMax.Dispose();
        
        // A single step, so a caller iterating progress sees one value, 1.
        yield return 1f;
    }

    public override void Rebuild()
    {
        base.Rebuild();
    }

    public override void CompileAndSave()
    {
        pipeline.SaveCompiledShader();
        pipelineFinal.SaveCompiledShader();
    }

    private struct PeakParameters
    {
        public float PeakStrength;
        public float SteepnessFactor;
        public float DistortionAmount;
    }
}
