/*
 * Border blend filter: Begin packs the height offset, strength and clamped blend range into the
 * pipeline's constant data, and Process dispatches the shader once over the current step.
 */
using System.Numerics;
using Controls.Ranges;
using Pipelines;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.General, noDistribution: false, noCleaning: false)]
internal class FilterBorderBlend : FilterBase
{
	private           BufferedPipeline<BorderBlendData> pipeline = null!;
	private struct BorderBlendData
	{
		public Vector2 BlendRangeClamp;
		public float   ScaledHeightOffset;
		public float   Strength;
	};

	[RangeSliderControl(-1000f, 1000f, false, "HeightOffset", PropertyChangedType.FilterChanged)]
	public float HeightOffset { get; set; } = 0f;
	
	[RangeControl(0f, 1f, "BlendRange", PropertyChangedType.FilterChanged, false)]
	public RangeF BlendRange { get; set; } = new RangeF(0, 1);

	public override void Initialize()
	{
		pipeline = new BufferedPipeline<BorderBlendData>("FilterBorderBlend");
		pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
	}

	public override void Begin(GeneratorData data)
	{
		base.Begin(data);

		// Divides by the terrain height scale to turn the slider offset into the shader's scaled
		// units.
		pipeline.DataBuffer.Data.ScaledHeightOffset = HeightOffset / (float)WorldCreator.Properties.TerrainBase.GetHeightScale();
		// The global and per-level percentages multiply, e.g. GeneralStrength 100 and a level step
		// of 50 give 0.5.
		pipeline.DataBuffer.Data.Strength           = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);

		var EPSILON = 0.001f;
		// Widens the range by EPSILON on each side while keeping it within 0 to 1, so it never has
		// zero width: (0.5, 0.5) becomes (0.499, 0.501), while (0, 1) stays (0, 1).
		pipeline.DataBuffer.Data.BlendRangeClamp = new Vector2(
	                                                 Math.Max(BlendRange.Min, EPSILON) - EPSILON,
	                                                 Math.Min(BlendRange.Max, 1.0f - EPSILON) + EPSILON);
	}

	/// <summary>
	/// Being an iterator, the dispatch runs on the first MoveNext, after which it reports full
	/// progress.
	/// </summary>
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
