/*
 * Drives the "distortion" compute shader with a seed, octave count, length and scale taken from
 * sliders. Begin converts the sliders into the parameter buffer, normalizing the percentage
 * sliders and rounding the whole-number ones, and Process records a single dispatch and yields 1.0
 * once.
 */
using System;
using System.Collections.Generic;
using WorldCreator3.Core.Types;
using Vulkan;
using Veldrid;
using Pipelines;
using Tuning;
using Dispatch;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using System.Runtime.CompilerServices;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Effect)]
class FilterDistortion : FilterBase
{
    private struct DistortionParams
	{
        public uint Seed3;
        public int Octaves3;
		public float NormalizedLength;
		public float NormalizedScale;
		public float Strength;
	}

	private BufferedPipeline<DistortionParams> pipeline;
    [RangeSliderControl(0f, 2048f, false, "Seed", PropertyChangedType.FilterChanged)]
    public float Seed { get; set; }

    [RangeSliderControl(0f, 100f, false, "Length", PropertyChangedType.FilterChanged)]
    public float Length { get; set; }

    [RangeSliderControl(1f, 100f, false, "Scale", PropertyChangedType.FilterChanged)]
    public float Scale { get; set; }

    [RangeSliderControl(1f, 8f, false, "Octaves", PropertyChangedType.FilterChanged)]
    public float Octaves { get; set; }

    public override void Initialize()
    {
        pipeline = new BufferedPipeline<DistortionParams>("distortion");
	    pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
		// Length and Scale are percentages mapped to fractions: Length 50 becomes 0.5 and Scale
		// 100 becomes 1.0.
		pipeline.DataBuffer.Data.NormalizedLength = Length / 100.0f;
		pipeline.DataBuffer.Data.NormalizedScale = Scale / 100.0f;
        // Seed is rounded to an int and then cast to uint; the slider keeps it within 0 to 2048,
        // so the cast does not meet a negative value.
        pipeline.DataBuffer.Data.Seed3 = (uint)FloatExtensions.RoundInt(Seed);
		// Octaves comes from a float slider, so it is rounded to a whole count between 1 and 8.
		pipeline.DataBuffer.Data.Octaves3 = FloatExtensions.RoundInt(Octaves);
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
