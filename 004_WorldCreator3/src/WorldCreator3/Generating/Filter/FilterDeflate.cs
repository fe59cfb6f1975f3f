/*
 * Runs a one-pass GPU compute filter named "deflate" over the generator data. Initialize builds
 * the pipeline once, Begin copies the Length slider and the step-scaled strength into its
 * parameter buffer, and Process dispatches it; Rebuild and CompileAndSave forward to the pipeline.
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

[Filter(FilterCategory.Effect)]
class FilterDeflate : FilterBase
{
    private struct DeflateParams
	{
		public float Length3;
		public float Strength;
	}

	private BufferedPipeline<DeflateParams> pipeline;
    [RangeSliderControl(1f, 100f, false, "Length", PropertyChangedType.FilterChanged)]
    public float Length { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<DeflateParams>("deflate");
	    pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
		pipeline.DataBuffer.Data.Length3 = Length;
		// Strength combines two percentages: GeneralStrength 50 and LevelStep 80 give 0.5 × 0.8 =
		// 0.4.
		pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
    }

    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData, null);
        yield return 1.0f;
    }

    public override void Rebuild() { pipeline.Reload(); }

	public override void CompileAndSave()
	{
		pipeline.SaveCompiledShader();
	}
}
