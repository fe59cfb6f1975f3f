/*
 * Runs the hills compute shader over the terrain with no extra bound resources. Begin copies
 * count, angle and strength settings into the HillsData buffer. Process dispatches it once.
 * Initialize must have built the pipeline first.
 */
using System.Collections.Generic;
using Veldrid;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Pipelines;
using Dispatch;
using Tuning;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Dry, false, false)]
class FilterHills : FilterBase
{
	private struct HillsData
	{
		public uint ModeFlag;
		public uint MinCount3;
		public uint MaxCount3;
		public float LevelStrength;
		public float Strength;
		public float RidgeStrength;
		public float MinAngle4;
		public float MaxAngle4;
	}

	private BufferedPipeline<HillsData> pipeline;

	/// <summary>
	/// Strength of the ridge
	/// </summary>
	[RangeSliderControl(0f, 200f, false, "RidgeStrength", PropertyChangedType.FilterChanged)]
	public float RidgeStrength { get; set; }

	[RangeSliderControl(0f, 8f, false, "MinCount", PropertyChangedType.FilterChanged)]
	public float MinCount { get; set; }

	[RangeSliderControl(0f, 8f, false, "MaxCount", PropertyChangedType.FilterChanged)]
	public float MaxCount { get; set; }

	[RangeSliderControl(0f, 90f, false, "MinAngle", PropertyChangedType.FilterChanged)]
	public float MinAngle { get; set; }

	[RangeSliderControl(0f, 90f, false, "MaxAngle", PropertyChangedType.FilterChanged)]
	public float MaxAngle { get; set; }

	public override void Initialize()
	{
		pipeline = new BufferedPipeline<HillsData>("FilterHills");
		pipeline.BuildPipeline();
	}

	public override void Begin(GeneratorData data)
	{
		base.Begin(data);

		// Counts are sliders from 0 to 8, so each is rounded to the nearest whole number before
		// the unsigned cast; for example 2.6 becomes 3.
		pipeline.DataBuffer.Data.MinCount3 = (uint)FloatExtensions.RoundInt(MinCount);
		pipeline.DataBuffer.Data.MaxCount3 = (uint)FloatExtensions.RoundInt(MaxCount);

		pipeline.DataBuffer.Data.RidgeStrength = RidgeStrength;
		pipeline.DataBuffer.Data.MinAngle4 = MinAngle;
		pipeline.DataBuffer.Data.MaxAngle4 = MaxAngle;
	
		// Unlike Strength below, the level step is passed unscaled, while GeneralStrength is
		// divided by 100 (for example 75 becomes 0.75).
		pipeline.DataBuffer.Data.LevelStrength = LevelStep[data.StepIndex];
		pipeline.DataBuffer.Data.Strength = GeneralStrength / 100f;
		// Always 1 here; there is no property that changes it.
		pipeline.DataBuffer.Data.ModeFlag = 1u;
	}

	public override IEnumerable<float> Process()
	{
		pipeline.Dispatch(generatorData);
		yield return 1;
	}

	public override void Rebuild()
	{
		base.Rebuild();
	}

	public override void CompileAndSave()
	{
		pipeline.SaveCompiledShader();
	}
}
