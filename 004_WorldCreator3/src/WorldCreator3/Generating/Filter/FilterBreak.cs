/*
 * Break filter: Begin copies the length, sample share and combined strength into the pipeline's
 * constant data, and Process dispatches the shader once for the current step; Rebuild and
 * CompileAndSave pass straight through to the pipeline.
 */
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Dry, false, false)]
internal class FilterBreak : FilterBase
{
	private               BufferedPipeline<BreakData>           pipeline = null!;
	private struct  BreakData
	{
		public float   Strength;
		public float   Length2;
		public float   Samples2;
	};

	[RangeSliderControl(0f, 100f, false, "Length", PropertyChangedType.FilterChanged)]
	public float Length { get; set; } = 25f;

	[RangeSliderControl(0f, 1f, false, "Samples", PropertyChangedType.FilterChanged)]
	public float Samples { get; set; } = 0.25f;

	public override void Initialize()
	{
		pipeline = new BufferedPipeline<BreakData>("FilterBreak");
		pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
	}

	public override void Begin(GeneratorData data)
	{
		base.Begin(data);

		// Scales the 0 to 100 slider down by 1000, so the default 25 becomes 0.025.
		pipeline.DataBuffer.Data.Length2  = Length / 1000f;
		pipeline.DataBuffer.Data.Samples2 = Samples;
		// The global and per-level percentages multiply, e.g. 100 and 50 give 0.5.
		pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
	}
	
	public override IEnumerable<float> Process()
	{
		pipeline.Dispatch(generatorData, null);
		yield return 1;
	}

	public override void Rebuild()
	{
		pipeline.Reload();
	}

	public override void CompileAndSave()
	{
		pipeline.SaveCompiledShader();
	}
}
