/*
 * Runs a GPU terrain simulation of rain, hydraulic erosion, wind and thermal erosion as one filter
 * step, with its settings exposed as slider properties. Begin sets up the GPU resources when
 * needed, in this order: InitSim builds the compute pipeline once, AssignTexture fetches three
 * pairs of textures sized to the step, and two resource sets are made with the pairs swapped.
 * Begin then converts the slider values into the uniform parameter block. Process records a clear
 * pass, then the set number of simulation dispatches that alternate between the two sets, then a
 * copy pass. It yields to the caller between batches of iterations.
 */
using System.Collections.Generic;
using Veldrid;
using Dispatch;
using Pipelines;
using Tuning;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;
namespace WorldCreator3.Generating.Filter
{
	/// <summary>
	/// The simulation filter keeps its GPU objects in fields so they live across steps. The
	/// textures and resource sets are replaced only when the generator hands back different
	/// textures.
	/// </summary>
	[WorldCreator3.Settings.Attributes.Filter(FilterCategory.Simulation, false, false)]
	class FilterGridSimulation : FilterBase
	{
		/// <summary>
		/// The value is truncated to a whole number of dispatches in Process, so 12.7 runs 12
		/// iterations.
		/// </summary>
		[Category("General", "MenuCategories")]
		[RangeSliderControl(1, 300, false, "Iterations", PropertyChangedType.FilterChanged)]
		public float Iterations { get; set; }

		[Category("Hydraulic Erosion", "MenuCategories")]
		[RangeSliderControl(0, 1, false, "Viscosity", PropertyChangedType.FilterChanged)]
		public float Viscosity { get; set; }
		[RangeSliderControl(0, 1, false, "Irregularity", PropertyChangedType.FilterChanged)]
		public float Irregularity { get; set; }
		/// <summary>
		/// Multiplied by 1000 before it reaches the shader, so the slider's 0 to 30 becomes 0 to
		/// 30000.
		/// </summary>
		[RangeSliderControl(0, 30, false, "Evaporation", PropertyChangedType.FilterChanged)]
		public float Evaporation { get; set; }
		[RangeSliderControl(0, 1, false, "SurfaceErosion", PropertyChangedType.FilterChanged)]
		public float SurfaceErosion { get; set; }
		[RangeSliderControl(0, 1, false, "AngleDependence", PropertyChangedType.FilterChanged)]
		public float AngleDependence { get; set; }
		[RangeSliderControl(0, 1, false, "LevelErosionMultiplier", PropertyChangedType.FilterChanged)]
		public float LevelErosionMultiplier { get; set; }
		/// <summary>
		/// Given in height units. Begin divides it by the terrain height scale so the shader works
		/// in normalized height.
		/// </summary>
		[RangeSliderControl(0, 500, false, "MaxErosionDepth", PropertyChangedType.FilterChanged)]
		public float MaxErosionDepth { get; set; }


		[Category("Rain", "MenuCategories")]
		[RangeSliderControl(0, 15, false, "RainStrength", PropertyChangedType.FilterChanged)]
		public float RainStrength { get; set; }
		[RangeSliderControl(0, 1, false, "RainProbability", PropertyChangedType.FilterChanged)]
		public float RainProbability { get; set; }


		[Category("Hydraulic Design", "MenuCategories")]
		[RangeSliderControl(-90, 90, false, "AngleOffset", PropertyChangedType.FilterChanged)]
		public float AngleOffset { get; set; }
		[RangeSliderControl(0, 1, false, "SedimentLoss", PropertyChangedType.FilterChanged)]
		public float SedimentLoss { get; set; }
		/// <summary>
		/// Stored as 1 minus this value. The 0 to 3 range therefore gives a retention from 1 down
		/// to -2.
		/// </summary>
		[RangeSliderControl(0, 3, false, "SedimentDeposit", PropertyChangedType.FilterChanged)]
		public float SedimentDeposit { get; set; }
		[RangeSliderControl(0, 1, false, "SedimentFill", PropertyChangedType.FilterChanged)]
		public float SedimentFill { get; set; }


		/// <summary>
		/// Degrees. Begin converts them to radians for the shader, as it does for AngleOffset.
		/// </summary>
		[Category("Wind", "MenuCategories")]
		[RangeSliderControl(0, 360, false, "WindDirection", PropertyChangedType.FilterChanged)]
		public float WindDirection { get; set; }
		[RangeSliderControl(0, 1, false, "WindStrength", PropertyChangedType.FilterChanged)]
		public float WindStrength { get; set; }
		[RangeSliderControl(0, 1, false, "WindRandomness", PropertyChangedType.FilterChanged)]
		public float WindRandomness { get; set; }



		[Category("Thermal Erosion", "MenuCategories")]
		[RangeSliderControl(0, 1, false, "Speed", PropertyChangedType.FilterChanged)]
		public float Speed { get; set; }
		[RangeSliderControl(0, 1, false, "Threshold", PropertyChangedType.FilterChanged)]
		public float Threshold { get; set; }
		/// <summary>
		/// Inverted and normalized in Begin as (5 - Smoothness) / heightScale. The slider's top
		/// value of 5 gives 0, and 0 gives 5 / heightScale.
		/// </summary>
		[RangeSliderControl(0, 5, false, "Smoothness", PropertyChangedType.FilterChanged)]
		public float Smoothness { get; set; }
		[RangeSliderControl(0, 500, false, "MaxThermalDepth", PropertyChangedType.FilterChanged)]
		public float MaxThermalDepth { get; set; }
		[RangeSliderControl(0, 1, false, "ThermalDeposit", PropertyChangedType.FilterChanged)]
		public float ThermalDeposit { get; set; }
		[RangeSliderControl(0, 1, false, "ThermalAddSub", PropertyChangedType.FilterChanged)]
		public float ThermalAddSub { get; set; }
		/// <summary>
		/// An integer slider, but it is copied into a float field of the parameter block.
		/// </summary>
		[RangeSliderControl(0, 1, false, "ThermalType", PropertyChangedType.FilterChanged)]
		public int ThermalType { get; set; }




		/// <summary>
		/// Helper passes that run before and after the simulation loop. Both are bound to the same
		/// six textures.
		/// </summary>
		private BufferedPipeline<SimulationParams> clearPipeline;
		private BufferedPipeline<SimulationParams> copyPipeline;

		/// <summary>
		/// The Read/Write pairs are ping-pong targets. Each pair is bound as input and output in
		/// one resource set and the other way round in the second set.
		/// </summary>
		private Veldrid.Texture DataReadTexture;
		private Veldrid.Texture DataWriteTexture;

		private Veldrid.Texture FlowReadTexture;
		private Veldrid.Texture FlowWriteTexture;

		private Veldrid.Texture SmoothReadTexture;
		private Veldrid.Texture SmoothWriteTexture;

		private ManagedConstantBuffer<SimulationParams> dataBuffer;
		private ManagedComputePipeline simulationPipeline;
		/// <summary>
		/// Set 1 for even iterations. Its partner resourceSetWrite has every read and write texture
		/// swapped and is used on odd iterations.
		/// </summary>
		private Veldrid.ResourceSet resourceSetRead;
		private Veldrid.ResourceSet resourceSetWrite;

		private readonly string shaderFolder;
		private readonly string outputFolder;
		private bool initialized;



		/// <summary>
		/// Uploaded as the "Data" uniform buffer of the simulation shader. The field order and
		/// types must stay in step with the shader's declaration, or every value after a mismatch
		/// is read from the wrong place.
		/// </summary>
		private struct SimulationParams
		{
			public uint IterationIndex;
			public float Viscosity2;
			public float Irregularity2;
			public float ScaledEvaporation;
			public float SurfaceErosion2;
			public float AngleDependence2;
			public float LevelErosionMultiplier2;
			public float NormalizedMaxErosionDepth;

			public float RainStrength3;
			public float RainProbability2;
			public float Reserved;

			public float AngleOffsetRadians;
			public float SedimentLoss2;
			public float SedimentRetention;
			public float SedimentFill2;

			public float WindDirectionRadians;
			public float WindStrength2;
			public float windRandomness;

			public float Speed2;
			public float NormalizedThreshold;
			public float ScaledThermalSmoothness;
			public float NormalizedMaxThermalDepth;
			public float ThermalRetention;
			public float ThermalAddSub2;
			public float ThermalType2;
			public float exposure;

			public float StepStrength;
		}

		public override void Initialize()
		{
			simulationPipeline = new ManagedComputePipeline();
			dataBuffer = new ManagedConstantBuffer<SimulationParams>();

			// The clear and copy passes get their own shaders. Their six-texture layout follows
			// the order later passed to UpdateResources in Begin.
			clearPipeline = new BufferedPipeline<SimulationParams>("simulation/clear.comp");
			clearPipeline.DistributionEarlyOut = false;

			copyPipeline = new BufferedPipeline<SimulationParams>("simulation/copy.comp");


			ResourceLayoutElementDescription[] texLayouts = new ResourceLayoutElementDescription[]
			{
				new ResourceLayoutElementDescription("dataRead", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("dataWrite", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("flowRead", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("flowWrite", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("smoothRead", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("smoothWrite", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
			};
			// Both helper pipelines share one layout in which every texture is read-write, unlike
			// the simulation layout, which marks the read side as read-only.
			copyPipeline.BuildPipeline(texLayouts);
			clearPipeline.BuildPipeline(texLayouts);
		}

		/// <summary>
		/// Asks the generator data for a square texture with the step's size. The reference and
		/// name are replaced only when a different texture comes back. Changed is then set, telling
		/// Begin that the resource sets point at stale textures.
		/// </summary>
		private void AssignTexture(ref Veldrid.Texture dest, Veldrid.PixelFormat format, GeneratorData data, ref bool changed, string name)
		{
			var requested = data.RequestTexture((uint)data.StepSize, (uint)data.StepSize, format);
			if (dest != requested)
			{
				changed = true;
				dest = requested;
				dest.Name = name;
			}
		}

		/// <summary>
		/// Builds the simulation pipeline only on the first call and does nothing afterwards.
		/// </summary>
		private void InitSim()
		{
			if (initialized) return;

			// Slot order defines binding 1: the uniform block, then one read and one write slot
			// for each of data, flow and smooth. The resource sets made in Begin must list their
			// resources in this same order.
			var texLayouts = new ResourceLayoutElementDescription[]
			{
				new ResourceLayoutElementDescription("Data", Veldrid.ResourceKind.UniformBuffer, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("dataRead", Veldrid.ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("dataTempWrite", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				 new ResourceLayoutElementDescription("flowRead", Veldrid.ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("flowTempWrite", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("smoothRead", Veldrid.ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute),
				new ResourceLayoutElementDescription("smoothTempWrite", Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
			};

			simulationPipeline = new ManagedComputePipeline();
			var graphics = WorldCreator.Renderer.Graphics;
			// Layout 0 is the generator's shared layout, which Process binds with
			// generatorData.ResourceSet. Layout 1 is the simulation's own.
			simulationPipeline.Description.ResourceLayouts = new Veldrid.ResourceLayout[2]
			{
				generatorData.ResourceLayout,
				graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(texLayouts))
			};
			dataBuffer = new ManagedConstantBuffer<SimulationParams>();
			dataBuffer.Update();
			// The shader is loaded from an embedded resource under shaderFolder, not from the file
			// CompileAndSaveShaders writes.
			byte[] byteCode = ResourceHelper.GetBytesFromResource(shaderFolder + "FilterGridSimulation.comp");
			ManagedShader.FromByteCodeFile(byteCode, simulationPipeline);
			initialized = true;
		}

		public override void Begin(GeneratorData data)
		{
			base.Begin(data);

			InitSim();


			// All six textures are requested before anything is rebuilt, so one changed texture is
			// enough to rebuild both sets and both helper pipelines.
			bool changed = false;
			AssignTexture(ref DataReadTexture, Veldrid.PixelFormat.R32_G32_B32_A32_Float, data, ref changed, "DataRead");
			AssignTexture(ref DataWriteTexture, Veldrid.PixelFormat.R32_G32_B32_A32_Float, data, ref changed, "DataWrite");

			AssignTexture(ref FlowReadTexture, Veldrid.PixelFormat.R32_G32_B32_A32_Float, data, ref changed, "FlowRead");
			AssignTexture(ref FlowWriteTexture, Veldrid.PixelFormat.R32_G32_B32_A32_Float, data, ref changed, "FlowWrite");

			AssignTexture(ref SmoothReadTexture, Veldrid.PixelFormat.R32_Float, data, ref changed, "SmoothRead");
			AssignTexture(ref SmoothWriteTexture, Veldrid.PixelFormat.R32_Float, data, ref changed, "SmoothWrite");

			if (changed)
			{
				var graphics = WorldCreator.Renderer.Graphics;
				// Commands already recorded may still use the old resource sets. They are flushed
				// and waited on before the sets are disposed and replaced.
				WorldCreator.Renderer.FlushCommandsAndWait(data.CommandList);
				resourceSetRead?.Dispose();
				resourceSetRead = graphics.ResourceFactory.CreateResourceSet(
						new Veldrid.ResourceSetDescription(
						simulationPipeline.Description.ResourceLayouts[1],
							dataBuffer.DeviceBuffer,
							DataReadTexture,

							DataWriteTexture,

							FlowReadTexture,
							FlowWriteTexture,
							SmoothReadTexture,
							SmoothWriteTexture));

				resourceSetWrite?.Dispose();
				// The same layout as resourceSetRead with each pair reversed. What one iteration
				// writes is bound as the read side on the next.
				resourceSetWrite = graphics.ResourceFactory.CreateResourceSet(
						new Veldrid.ResourceSetDescription(
						simulationPipeline.Description.ResourceLayouts[1],
							dataBuffer.DeviceBuffer,
							DataWriteTexture,
							DataReadTexture,

							FlowWriteTexture,
							FlowReadTexture,

							SmoothWriteTexture,
							SmoothReadTexture));

				copyPipeline.UpdateResources(
					DataReadTexture,
					DataWriteTexture,
					FlowReadTexture,
					FlowWriteTexture,
					SmoothReadTexture,
					SmoothWriteTexture);
				clearPipeline.UpdateResources(
					DataReadTexture,
					DataWriteTexture,
					FlowReadTexture,
					FlowWriteTexture,
					SmoothReadTexture,
					SmoothWriteTexture);
			}

			dataBuffer.Data.Viscosity2 = Viscosity;
			dataBuffer.Data.Irregularity2 = Irregularity;
			dataBuffer.Data.ScaledEvaporation = Evaporation * 1000;
			dataBuffer.Data.SurfaceErosion2 = SurfaceErosion;
			dataBuffer.Data.AngleDependence2 = AngleDependence;
			dataBuffer.Data.LevelErosionMultiplier2 = LevelErosionMultiplier;
			// Depths and thresholds are divided by the terrain height scale. With a scale of 500,
			// a MaxErosionDepth of 250 becomes 0.5.
			dataBuffer.Data.NormalizedMaxErosionDepth = MaxErosionDepth / WorldCreator.Properties.TerrainBase.GetHeightScale();
			dataBuffer.Data.RainStrength3 = RainStrength;
			dataBuffer.Data.RainProbability2 = RainProbability;
			dataBuffer.Data.Reserved = 0;
			dataBuffer.Data.AngleOffsetRadians = FloatExtensions.DegreesToRadians(AngleOffset);
			dataBuffer.Data.SedimentLoss2 = SedimentLoss;
			dataBuffer.Data.SedimentRetention = 1 - SedimentDeposit;
			dataBuffer.Data.SedimentFill2 = SedimentFill;
			dataBuffer.Data.WindDirectionRadians = FloatExtensions.DegreesToRadians(WindDirection);
			dataBuffer.Data.WindStrength2 = WindStrength;
			dataBuffer.Data.windRandomness = WindRandomness;
			dataBuffer.Data.Speed2 = Speed;
			dataBuffer.Data.NormalizedThreshold = Threshold / WorldCreator.Properties.TerrainBase.GetHeightScale();
			dataBuffer.Data.ScaledThermalSmoothness = (5 - Smoothness) / WorldCreator.Properties.TerrainBase.GetHeightScale();
			dataBuffer.Data.NormalizedMaxThermalDepth = MaxThermalDepth / WorldCreator.Properties.TerrainBase.GetHeightScale();
			dataBuffer.Data.ThermalRetention = 1 - ThermalDeposit;
			dataBuffer.Data.ThermalAddSub2 = ThermalAddSub;
			dataBuffer.Data.ThermalType2 = ThermalType;
			dataBuffer.Data.exposure = 0.2f;
			// Both percentages are turned into fractions and multiplied. A GeneralStrength of 50
			// and a LevelStep entry of 80 give 0.5 × 0.8 = 0.4. The result is written to both the
			// simulation block and the copy pipeline's block.
			dataBuffer.Data.StepStrength = dataBuffer.Data.StepStrength = copyPipeline.DataBuffer.Data.StepStrength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
		}

		public override IEnumerable<float> Process()
		{
			// Each 16-wide tile keeps a 2-texel margin on every side, so it covers 12 new texels
			// per axis. An area 512 wide needs ceil(512 / 12) = 43 groups.
			int margin = 2;
			int usedSize = 16;
			int effectiveArea = usedSize - margin * 2;
			var threadCounts = new Core.Types.StoreVector2<uint>(FloatExtensions.CeilUInt(generatorData.ConstantBuffer.Data.Area.Z / (float)effectiveArea), FloatExtensions.CeilUInt(generatorData.ConstantBuffer.Data.Area.W / (float)effectiveArea));

			//Clear
			generatorData.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
			// The clear pass runs after a barrier so earlier compute writes have finished before
			// it starts.
			clearPipeline.Dispatch(generatorData);

			//Simulate
			generatorData.CommandList.SetPipeline(simulationPipeline);
			generatorData.CommandList.SetComputeResourceSet(0, generatorData.ResourceSet);
			for (uint i = 0; i < (uint)Iterations; i++)
			{
				// Each iteration waits on the previous dispatch's writes, which it reads through
				// the swapped set.
				generatorData.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
				//Update Data
				dataBuffer.Data.IterationIndex = i;
				dataBuffer.Update(generatorData.CommandList);

				// Even iterations bind resourceSetRead and odd ones bind resourceSetWrite,
				// alternating which texture of each pair is written.
				generatorData.CommandList.SetComputeResourceSet(1, (i % 2 == 0 ? resourceSetRead : resourceSetWrite));
				generatorData.CommandList.Dispatch(threadCounts.X, threadCounts.Y, 1);

				// True on iteration 0 and every GetYieldIterations iterations after that, so the
				// caller always gets control at least once.
				if (i % GetYieldIterations() == 0)
				{
					yield return 0;
					// The caller may record other work on the command list between resumptions.
					// The simulation pipeline and set 0 are bound again before the next dispatch;
					// set 1 is rebound each iteration anyway.
					generatorData.CommandList.SetPipeline(simulationPipeline);
					generatorData.CommandList.SetComputeResourceSet(0, generatorData.ResourceSet);
				}
			}
			// The last simulation writes must be visible before the copy pass reads them back.
			generatorData.CommandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);

			//Copy to origin
			copyPipeline.Dispatch(generatorData);

			// The loop yields 0 each time it pauses. A final 1 follows once the copy has been
			// recorded.
			yield return 1;
		}

		public override void Rebuild()
		{
			// The simulation pipeline is rebuilt, while the two helper pipelines are reloaded
			// through their own mechanism.
			simulationPipeline.Rebuild();
			clearPipeline.Reload();
			copyPipeline.Reload();
		}

		public override void Dispose()
		{
			base.Dispose();
			// The null checks cover disposal before Initialize has created the pipelines.
			simulationPipeline?.Dispose();
			clearPipeline?.ReleaseResources();
			copyPipeline?.ReleaseResources();
		}

		private void CompileAndSaveShaders()
		{
			// Compiles the simulation source file to SPIR-V with the entry point "sim". It creates
			// the output subfolder first, because WriteAllBytes fails if the directory is missing.
			var shader = ManagedShader.FromFile(shaderFolder + "FilterGridSimulation.comp");
			var path = outputFolder + "simulation/FilterGridSimulation.comp.spv";

			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			System.IO.File.WriteAllBytes(path, shader.CompileToSpirv(Veldrid.ShaderStages.Compute, "sim"));
		}

		public override void CompileAndSave()
		{
			// The helper pipelines save their own compiled shaders. The simulation shader is
			// compiled and written separately afterwards.
			copyPipeline.SaveCompiledShader();
			clearPipeline.SaveCompiledShader();

			CompileAndSaveShaders();
		}
	}
}
