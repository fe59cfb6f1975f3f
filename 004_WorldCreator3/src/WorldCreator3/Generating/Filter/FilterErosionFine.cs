/*
 * Runs the "erosion_fine" compute shader as two pipelines, a cavity pass and a final pass, built
 * from the same shader name. Begin writes identical slider values into both parameter buffers, and
 * the pipelines differ in that the cavity one has DistributionEarlyOut turned off. Process
 * dispatches the cavity pass, then the final pass, and then records a compute-to-compute barrier
 * so shader writes are visible to later compute reads. Rebuild and CompileAndSave act on both
 * pipelines.
 */
using System;
using System.Collections.Generic;
using WorldCreator3.Core.Types;
using Vulkan;
using Veldrid;
using Pipelines;
using Tuning;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using System.Runtime.CompilerServices;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Erosion, true)]
class FilterErosionFine : FilterBase
{
	private struct ErosionFineParams
	{
		public float GlobalStrength;
		public float Strength3;
		public float Sign2;
		public float StepSize2;
		public float SampleSize2;
		public float Depth3;
		public float MinAngle3;
		public float MaxAngle3;
	}

	/// <summary>
	/// Each pipeline keeps its own parameter buffer, so every field must be set on both; the
	/// chained assignments in Begin do that.
	/// </summary>
	private BufferedPipeline<ErosionFineParams> cavityPipeline;
	private BufferedPipeline<ErosionFineParams> finalPipeline;

    [RangeSliderControl(0f, 1f, false, "Strength", PropertyChangedType.FilterChanged)]
    public float Strength { get; set; }

    [RangeSliderControl(0f, 1f, false, "Sign", PropertyChangedType.FilterChanged)]
    public float Sign { get; set; }

    [RangeSliderControl(0f, 1f, false, "StepSize", PropertyChangedType.FilterChanged)]
    public float StepSize { get; set; }

    [RangeSliderControl(0f, 1f, false, "SampleSize", PropertyChangedType.FilterChanged)]
    public float SampleSize { get; set; }

    [RangeSliderControl(0f, 1f, false, "Depth", PropertyChangedType.FilterChanged)]
    public float Depth { get; set; }

    [RangeSliderControl(0f, 90f, false, "MinAngle", PropertyChangedType.FilterChanged)]
    public float MinAngle { get; set; }

    [RangeSliderControl(0f, 90f, false, "MaxAngle", PropertyChangedType.FilterChanged)]
    public float MaxAngle { get; set; }

    public override void Initialize()
    {
        cavityPipeline = new BufferedPipeline<ErosionFineParams>("erosion_fine");
	    // Set before BuildPipeline runs, and only on the cavity pipeline; the final pipeline keeps
	    // its default.
	    cavityPipeline.DistributionEarlyOut = false;
        finalPipeline = new BufferedPipeline<ErosionFineParams>("erosion_fine");
	    cavityPipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
	    finalPipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
		cavityPipeline.DataBuffer.Data.Strength3 = finalPipeline.DataBuffer.Data.Strength3 = Strength;
		cavityPipeline.DataBuffer.Data.Sign2 = finalPipeline.DataBuffer.Data.Sign2 = Sign;
		cavityPipeline.DataBuffer.Data.StepSize2 = finalPipeline.DataBuffer.Data.StepSize2 = StepSize;
		cavityPipeline.DataBuffer.Data.SampleSize2 = finalPipeline.DataBuffer.Data.SampleSize2 = SampleSize;
		cavityPipeline.DataBuffer.Data.Depth3 = finalPipeline.DataBuffer.Data.Depth3 = Depth;
		cavityPipeline.DataBuffer.Data.MinAngle3 = finalPipeline.DataBuffer.Data.MinAngle3 = MinAngle;
		cavityPipeline.DataBuffer.Data.MaxAngle3 = finalPipeline.DataBuffer.Data.MaxAngle3 = MaxAngle;
		// Uses the same scaling as the other filters: GeneralStrength 100 and LevelStep 50 give
		// 1.0 × 50 × 0.01 = 0.5.
		finalPipeline.DataBuffer.Data.GlobalStrength = cavityPipeline.DataBuffer.Data.GlobalStrength = GeneralStrength / 100.0f * LevelStep[data.StepIndex] * 0.01f;
    }

    public override IEnumerable<float> Process()
    {
        // The cavity pass is recorded before the final pass on the same command list.
        cavityPipeline.Dispatch(generatorData, null);
        finalPipeline.Dispatch(generatorData, null);
        // The barrier makes shader writes from these dispatches visible to the compute shader
        // reads that follow.
        generatorData.CommandList.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        yield return 1.0f;
    }

    public override void Rebuild()
    {
		cavityPipeline.Reload();
		finalPipeline.Reload();
    }

	public override void CompileAndSave()
	{
		cavityPipeline.SaveCompiledShader();
		finalPipeline.SaveCompiledShader();
	}
}
