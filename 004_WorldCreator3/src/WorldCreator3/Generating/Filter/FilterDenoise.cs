/*
 * Applies the "denoise" compute shader in one dispatch, after Begin has copied the deviation,
 * threshold, radius and step-scaled strength sliders into the pipeline's parameter buffer. Begin
 * has to run before Process, because the dispatch uses whatever the buffer currently holds.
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
class FilterDenoise : FilterBase
{
    private struct DenoiseParams
	{
		public float Deviation2;
		public float Threshold2;
        public float Radius3;
		public float Strength;
	}

	private BufferedPipeline<DenoiseParams> pipeline;

    [RangeSliderControl(0.0f, 10f, false, "Deviation", PropertyChangedType.FilterChanged)]
    public float Deviation { get; set; }

    [RangeSliderControl(0f, 1f, false, "Threshold", PropertyChangedType.FilterChanged)]
    public float Threshold { get; set; }

    [RangeSliderControl(0f, 3f, false, "Radius", PropertyChangedType.FilterChanged)]
    public float Radius { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<DenoiseParams>("denoise");
	    pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        // Offset by 0.01 so the value stays positive: the slider's minimum of 0 becomes 0.01.
        pipeline.DataBuffer.Data.Deviation2 = Deviation + 0.01f;
        // Scaled by a tenth with a floor of 0.0001: Threshold 0.5 gives 0.05, and Threshold 0
        // gives 0.0001.
        pipeline.DataBuffer.Data.Threshold2 = Math.Max(Threshold * 0.1f, 0.0001f);
        pipeline.DataBuffer.Data.Radius3 = Radius;
		pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
    }

    public override IEnumerable<float> Process()
    {
        // The iterator body is lazy, so the dispatch happens only when the caller starts
        // enumerating.
        pipeline.Dispatch(generatorData, null);
        yield return 1.0f;
    }

    public override void Rebuild() { pipeline.Reload(); }

	public override void CompileAndSave()
	{
		pipeline.SaveCompiledShader();
	}
}
