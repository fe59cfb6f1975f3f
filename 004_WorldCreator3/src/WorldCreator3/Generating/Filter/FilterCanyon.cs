/*
 * Canyon filter: Begin fills the pipeline's constants from the sharpness settings, several fixed
 * values, and separate global and per-level strengths, and Process dispatches the shader once for
 * the current step.
 */
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Dry, false, false)]
internal class FilterCanyon : FilterBase
{
	private                BufferedPipeline<CanyonData> pipeline = null!;

	private struct CanyonData
	{
		public uint   PassCount;
		public uint   Sharpness2;
		public uint   Mode;
		public float  Strength;
		public float  LevelScale;
		public float  SharpnessScale;
		public float  ScaleFactor;
	}

	[RangeSliderControl(2f, 5f, false, "Sharpness", PropertyChangedType.FilterChanged)]
	public int Sharpness { get; set; } = 4;

	[RangeSliderControl(0f, 100f, false, "SharpnessStrength", PropertyChangedType.FilterChanged)]
	public float SharpnessStrength { get; set; } = 50f;

	public override void Initialize()
	{
		pipeline = new BufferedPipeline<CanyonData>("FilterCanyon");
		pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
	}

	public override void Begin(GeneratorData data)
	{
		base.Begin(data);

		// Sharpness comes from a slider ranging 2 to 5 and is passed unchanged as a uint.
		pipeline.DataBuffer.Data.Sharpness2     = (uint)Sharpness;
		// Maps SharpnessStrength 0 to 100 onto 140 to 250; the default 50 gives 195.
		pipeline.DataBuffer.Data.SharpnessScale = (SharpnessStrength / 100f) * 110 + 140;
		pipeline.DataBuffer.Data.ScaleFactor    = 100;
		pipeline.DataBuffer.Data.Mode           = 1;
		pipeline.DataBuffer.Data.PassCount      = 6;
		// Unlike the border blend and break filters, level and global strength reach the shader as
		// two separate 0 to 1 factors rather than one product.
		pipeline.DataBuffer.Data.LevelScale     = LevelStep[data.StepIndex] / 100f;
		pipeline.DataBuffer.Data.Strength       = GeneralStrength / 100f;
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
