/*
 * Base for GPU terrain filters: a generator calls Begin with the step's GeneratorData, which every
 * later method reads through generatorData, then enumerates Process, whose yielded floats report
 * progress. Derived filters fill their shader constants in Begin and scale them by GeneralStrength
 * and the LevelStep entry for the step. Shared helpers size textures from the level steps, run the
 * distribution pipeline over the current step, and build a heatmap into a texture on the
 * generator's command list. Dispose releases the owned distribution pipeline.
 */
using System.Runtime.Serialization;
using Controls.Presets;
using Dispatch;
using SettingsControls;
using Tuning;
using Veldrid;
using Vulkan;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util.Extensions;
using SortableList;

namespace WorldCreator3.Generating.Filter;

public abstract class FilterBase : IFilter
{
	/// <summary>
	/// One timing slot per generation step, read by step index in every time getter, so an index
	/// outside MaxGenerationSteps throws.
	/// </summary>
	private TimeSpan[] genTime = new TimeSpan[WorldCreator.User.MaxGenerationSteps];
	protected GeneratorData generatorData = null!;
	private TimeSpan startTime;

	#region Settings

	[RangeSliderControl(0f, 100f, false, "GeneralStrength", PropertyChangedType.FilterChanged)]
	public float GeneralStrength { get; set; } = 100f;

	[MemberNameControl("Invert", PropertyChangedType.FilterChanged)]
	public bool Invert { get; set; } = false;

	[SortableList("OperationCompare", PropertyChangedType.FilterChanged, true)]
	public FilterOperationCompare OperationCompare { get; set; } = FilterOperationCompare.Threshold;

	[ToggleControl("LevelStep", PropertyChangedType.FilterChanged)]
	[Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
	public virtual List<float> LevelStep { get; set; } = new();

	[Category("Area", null, false, 0)]
	public FilterArea Area { get; set; } = new();

	[IgnoreDataMember] public FilterDistributionPipeline DistributionPipeline { get; private set; } = new();

	#endregion

	public abstract void          Initialize();
	public abstract IEnumerable<float> Process();

	public virtual TimeSpan ProgressTime(int index)
	{
		return genTime[index];
	}

	public virtual  TimeSpan GetGeneratorTime(int index) => genTime[index];
	public virtual  void     Rebuild() { }

	public TimeSpan GetIterationTime(int index)
	{
		return genTime[index];
	}

	/// <summary>
	/// Divides the per-frame time budget by the previous step's iteration time and rounds up, e.g.
	/// a 10 ms budget over a 4 ms iteration gives 3 iterations per frame.
	/// </summary>
	public int GetYieldIterations()
	{
		return FloatExtensions.CeilInt((float)(WorldCreator.User.GeneratorTimePerFrame / GetIterationTime(generatorData.StepIndex - 1).TotalMilliseconds));
	}

	/// <summary>
	/// The loop keeps the largest index it visits, so the result is the last index of LevelStep, or
	/// 0 when it is empty; 15 entries give 14.
	/// </summary>
	public int GetHighestLevelStep()
	{
		var max = 0;
		for (var i = 0; i < LevelStep.Count; i++)
		{
			if (i > max)
				max = i;
		}

		return max;
	}
	
	/// <summary>
	/// A new filter acts at full strength on every level, as a new biome does; a loaded filter's
	/// steps replace these.
	/// </summary>
	protected FilterBase() => FillLevelSteps(Enumerable.Repeat(100f, 15).ToArray());

	/// <summary>
	/// Clears first so the list ends up exactly as long as v.
	/// </summary>
	protected void FillLevelSteps(params float[] v)
	{
		LevelStep.Clear();
		LevelStep.AddRange(v);
	}

	public virtual void Begin(GeneratorData data)
	{
		generatorData = data;
	}

	public void End()
	{
	}

	/// <summary>
	/// Runs this filter's distribution pipeline over the current step with the active distribution
	/// properties; Begin must already have set generatorData.
	/// </summary>
	public void DoDistribution(FilterProperties properties)
	{
		DistributionPipeline.Generate(generatorData.CommandList, generatorData, null, this,
		                              properties.Distribution.RootDistribution.GetActiveProperties(false, true));
	}

	/// <summary>
	/// A level weight of 0.01 or less counts as inactive.
	/// </summary>
	public virtual bool IsActive(int stepIndex)
	{
		return LevelStep[stepIndex + 1] > 0.01f;
	}

	public abstract void CompileAndSave();

	public virtual void Dispose()
	{
		DistributionPipeline?.Dispose();
		DistributionPipeline = null;
	}

	/// <summary>
	/// Requests a square texture of side 2^(n-1), where n is the lower of the data's highest index
	/// and GetHighestLevelStep, since the subtraction binds before the shift; 15 steps (14) and
	/// HighestIndex 10 give 1 &lt;&lt; 9 = 512. dest, its name and changed are only touched when a
	/// different texture comes back.
	/// </summary>
	protected void AssignTexture(ref Texture dest, PixelFormat format, GeneratorData data, ref bool changed,
	                             string      name)
	{
		var width = 1U << data.HighestIndex.Min(GetHighestLevelStep()) - 1;
		var t = data.RequestTexture(width, width, format);
		if (dest == (t!)) return;

		changed = true;
		dest = t;
		dest.Name = name;
	}

	/// <summary>
	/// As an iterator, nothing here runs until it is enumerated, and the heatmap dispatch, copy and
	/// submit after the distribution updates only happen once the caller enumerates to the end.
	/// </summary>
	protected IEnumerable<float> GenerateHeatmap(Texture                 texture, DistributionSettings settings,
	                                             FilterDistributionPipeline distributionPipeline)
	{
		var cl = generatorData.CommandList;
		var executed = cl.CommandBufferBegun;
		// If the list is already recording, pending commands are flushed and waited on instead,
		// and the list stays open for the caller.
		if (executed == false) cl.Begin();
		else WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);

		foreach (var distribution in settings.RootDistribution.GetActiveProperties(false, true))
		{
			foreach (var p in distribution.Update(cl, texture.Width, texture.Height))
			{
				yield return p;
			}
		}

		// Sets the constant buffer area to the full step size before the heatmap dispatch reads
		// it.
		generatorData.ConstantBuffer.Data.Area = new StoreVector4<int>(0, 0, generatorData.StepSize, generatorData.StepSize);
		generatorData.ConstantBuffer.Update(cl);
		
		cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
		
		distributionPipeline.Set(generatorData.Biome, settings?.RootDistribution);
		WorldCreator.Generator.HeatmapDistributionResources.Update(distributionPipeline);
		
		distributionPipeline.Generate(cl, generatorData, WorldCreator.Generator.HeatmapDistributionResources, null,
		                              settings.RootDistribution.GetActiveProperties(false, true));

		// Makes the compute writes visible to the copy that follows.
		cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferWrite, 
		           VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
		
		var resultTexture = WorldCreator.Generator.HeatmapDistributionResources.FinalTexture;
		
		// Copies only the overlapping region, so textures of different sizes never overrun one
		// another.
		cl.CopyTexture(resultTexture,
		               0, 0, 0, 0, 0,
		               texture,
		               0, 0, 0, 0, 0,
		               texture.Width.Min(resultTexture.Width), texture.Height.Min(resultTexture.Height), 1, 1);

		// Makes the copied texture readable by later compute shaders.
		cl.Barrier(VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead,
		           VkPipelineStageFlags.Transfer, VkPipelineStageFlags.ComputeShader);

		// Only a command list this method began is ended, submitted and waited on, so the texture
		// is complete when enumeration finishes.
		if (executed == false)
		{
			cl.End();
			WorldCreator.Renderer.Graphics.SubmitCommands(cl);
			WorldCreator.Renderer.Graphics.WaitForIdle();
		}
	}
}
