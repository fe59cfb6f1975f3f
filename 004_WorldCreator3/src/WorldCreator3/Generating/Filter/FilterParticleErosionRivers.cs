/*
 * Runs a GPU droplet-erosion pass over the heightmap for one generator step. Initialize creates
 * the constant buffer, particle buffer and finalize pipeline. Begin then builds the three compute
 * pipelines once, (re)allocates the index, stream and rain textures, grows the particle buffer,
 * rebuilds the shared resource set when anything was reallocated, and fills the constant buffer.
 * ProcessGPU repeats clear, spawn (first iteration only) and simulate dispatches for ClampedLength
 * iterations, copying each iteration's result back as the next input and yielding progress
 * fractions, then dispatches the finalize pipeline. Initialize must run before Begin, and Begin
 * before Process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Controls.Presets;
using Controls.Sections;
using Converters;
using Dispatch;
using Equ;
using Newtonsoft.Json;
using Pipelines;
using SettingsControls;
using Tuning;
using Veldrid;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.EqualityChecks;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Generating.Filter
{
	[WorldCreator3.Settings.Attributes.Filter(FilterCategory.Erosion, false, false)]
	class FilterParticleErosionRivers : FilterBase
	{
		/// <summary>
		/// All three pipelines bind set 0 to the generator's layout and set 1 to identically
		/// described erosion layouts, so one resource set built in Begin serves all of them.
		/// </summary>
		private ManagedComputePipeline erosionPipelineSpawn;
		private ManagedComputePipeline erosionPipelineSimulate;
		private ManagedComputePipeline erosionPipelineClear;

		private BufferedPipeline<FinalizeParameters> finalizePipeline;
		/// <summary>
		/// Guards InitSim so the pipelines and shaders are created once per instance, not on every
		/// Begin.
		/// </summary>
		private bool initialized;

		readonly string shaderFolder = "WorldCreator3.Resources.Shader.Generator.Erosion.";
		readonly string outputFolder = "../../Source/WorldCreator3/Resources/Shader/";

		/// <summary>
		/// Per-droplet state held in the particle structured buffer; field order and sizes define
		/// the element layout the compute shaders read and write.
		/// </summary>
		struct ParticleData
		{
			public Vector2 Position;
			public Vector2 Velocity;
			public float Water;
			public float Sediment;
		}

		/// <summary>
		/// Uploaded to the "map0" uniform binding; field order defines the GPU layout. Begin sets
		/// most fields, and ProcessGPU rewrites Seed4 and Iteration on every iteration.
		/// </summary>
		struct ErosionParameters
		{
			public int Seed4;
			public int TotalDrops;
			public int ClampedLength;
			public int Iteration;
			public int SmoothEnabled;
			public int RainMapEnabled;
			public float Delta2;
			public float StepSize3;
			public float Inertia2;
			public float Scale;
			public float RiverForming2;
			public float InitialWater2;
			public float WaterEliminationThreshold2;
			public float TransportRate2;
			public float Evaporation3;
			public float ErosionStrength2;
			public float SedimentLoss3;
			public float WindAngle;
			public float WindStrength3;
			public float ErosionMultiplier2;
			public float DepositionMultiplier2;
			public float FlowAngle;
			public float RandomAngle;
		}

		struct FinalizeParameters
		{
			public float Strength;
		}

		/// <summary>
		/// Droplet count for the current step, computed in Begin and reused for spawn and simulate
		/// dispatch sizes and progress pacing.
		/// </summary>
		private int totalDrops;

		private ManagedConstantBuffer<ErosionParameters> dataBuffer;
		private ManagedDataBuffer<ParticleData> particleBuffer;

		private ResourceSet resourceSetParticles;

		/// <summary>
		/// After each simulate dispatch, indexTexture1 is copied into indexTexture0, so the next
		/// iteration reads the previous result.
		/// </summary>
		private Texture indexTexture0;
		private Texture indexTexture1;

		private Texture streamMap0;
		private Texture streamMap1;

		private DistributionSettings erosionMapDistributionSettings;
		private FilterDistributionPipeline erosionMapDistributionPipeline;
		/// <summary>
		/// Exists only while UseRainMap is on; otherwise the renderer's white texture is bound in
		/// its place.
		/// </summary>
		private Texture erosionMap;


		[SeparatorControl("Seed", PropertyChangedType.FilterChanged)]
		public uint Seed { get; set; }

		[RangeSliderControl(0f, 1f, false, "RainStrength", PropertyChangedType.FilterChanged)]
		public float RainStrength { get; set; }

		/// <summary>
		/// Replace makes a deserialized list overwrite the 15 default entries instead of appending
		/// to them.
		/// </summary>
		[ToggleControl("RainLevels", PropertyChangedType.FilterChanged)]
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
		public List<float> RainLevels { get; set; } = [.. Enumerable.Repeat(100f, 15)];

		[MemberNameControl("UseRainMap", PropertyChangedType.FilterChanged)]
		public bool UseRainMap { get; set; }

		[EqualityCheck(nameof(UseRainMap), true)]
		[UISkipInside]
		[Distribution2.DistributionAttribute("RainMap", PropertyChangedType.FilterChanged)]
		[JsonConverter(typeof(DistributionPropertyConverter))]
		public DistributionProperty RainMap { get; set; }
		[RangeSliderControl(0f, 2f, false, "StepSize", PropertyChangedType.FilterChanged)] public float StepSize { get; set; }

		[RangeSliderControl(0f, 1f, false, "Inertia", PropertyChangedType.FilterChanged)] public float Inertia { get; set; }

		[RangeSliderControl(0f, 1f, false, "RiverForming", PropertyChangedType.FilterChanged)] public float RiverForming { get; set; }

		[RangeSliderControl(0f, 1f, false, "SedimentLoss", PropertyChangedType.FilterChanged)] public float SedimentLoss { get; set; }

		[MemberNameControl("Smooth", PropertyChangedType.FilterChanged)] public bool Smooth { get; set; }

		[RangeSliderControl(0f, 512f, false, "ErosionStrength", PropertyChangedType.FilterChanged)]
		public float ErosionStrength { get; set; }

		[RangeSliderControl(0f, 4f, false, "InitialWater", PropertyChangedType.FilterChanged)] public float InitialWater { get; set; }

		[RangeSliderControl(0f, 512f, false, "MaxLength", PropertyChangedType.FilterChanged)] public float MaxLength { get; set; }

		[RangeSliderControl(0f, 1f, false, "TransportRate", PropertyChangedType.FilterChanged)] public float TransportRate { get; set; }

		[RangeSliderControl(0f, 4f, false, "ErosionMultiplier", PropertyChangedType.FilterChanged)]
		public float ErosionMultiplier { get; set; }

		[RangeSliderControl(0f, 4f, false, "DepositionMultiplier", PropertyChangedType.FilterChanged)]
		public float DepositionMultiplier { get; set; }

		[RangeSliderControl(0f, 1f, false, "Evaporation", PropertyChangedType.FilterChanged)] public float Evaporation { get; set; }

		public float WaterEliminationThreshold { get; set; }

		[RangeSliderControl(0f, 2f, false, "Delta", PropertyChangedType.FilterChanged)] public float Delta { get; set; }

		[RangeSliderControl(-180f, 180f, false, "FlowRotation", PropertyChangedType.FilterChanged)]
		public float FlowRotation { get; set; }

		[RangeSliderControl(0f, 45f, false, "RandomRotation", PropertyChangedType.FilterChanged)]
		public float RandomRotation { get; set; }

		[RangeSliderControl(-180f, 180f, false, "WindDir", PropertyChangedType.FilterChanged)] public float WindDir { get; set; }

		[RangeSliderControl(0f, 1f, false, "WindStrength", PropertyChangedType.FilterChanged)] public float WindStrength { get; set; }

		/// <summary>
		/// Threads per group assumed when dividing droplets into spawn and simulate workgroups.
		/// </summary>
		int GetKernelSize()
		{
			return 256;
		}

		/// <summary>
		/// Droplets = floor(stepSize² × level% × RainStrength × 8). Example: stepSize 1024, level
		/// 100, RainStrength 0.5 gives 1048576 × 1 × 0.5 × 8 = 4194304; RainStrength 0 gives no
		/// droplets.
		/// </summary>
		int CalcTotalDrops(int stepSize, int level)
		{
			return FloatExtensions.FloorInt(stepSize * stepSize * RainLevels[level] * 0.01f * RainStrength * 8f);
		}
		/// <summary>
		/// The filter is skipped for a step whose rain level at stepIndex + 1 is 0.01 or below.
		/// </summary>
		public override bool IsActive(int stepIndex) => base.IsActive(stepIndex) && RainLevels[stepIndex + 1] > 0.01f;

		/// <summary>
		/// Creates only what does not depend on a generator pass; Begin later fills the constant
		/// buffer and sizes the particle buffer.
		/// </summary>
		public override void Initialize()
		{
			dataBuffer = new ManagedConstantBuffer<ErosionParameters>();
			dataBuffer.Update(null);
			particleBuffer = new(true);

			finalizePipeline = new BufferedPipeline<FinalizeParameters>("FinalizePushConstants");
			finalizePipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
		}

		void InitSim()
		{
			if (initialized) return;

			// The order of these seven bindings must match the argument order of CreateResourceSet
			// in Begin.
			var resourceLayout2 = new ResourceLayoutElementDescription[]
			{
				new ResourceLayoutElementDescription("map0", ResourceKind.UniformBuffer, ShaderStages.Compute),
				new ResourceLayoutElementDescription("TerrainIndex0", ResourceKind.TextureReadWrite, ShaderStages.Compute),
				new ResourceLayoutElementDescription("TerrainIndex1", ResourceKind.TextureReadWrite, ShaderStages.Compute),
				new ResourceLayoutElementDescription("Data", ResourceKind.StructuredBufferReadWrite, ShaderStages.Compute),
				new ResourceLayoutElementDescription("StreamMap0", ResourceKind.TextureReadOnly, ShaderStages.Compute),
				new ResourceLayoutElementDescription("StreamMap1", ResourceKind.TextureReadOnly, ShaderStages.Compute),
				new ResourceLayoutElementDescription("RainMap", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			};

			erosionPipelineSpawn = new ManagedComputePipeline();
			erosionPipelineSimulate = new ManagedComputePipeline();
			erosionPipelineClear = new ManagedComputePipeline();

			var device = WorldCreator.Renderer.Graphics;

			erosionPipelineSpawn.Description.ResourceLayouts = new ResourceLayout[]
			{
				generatorData.ResourceLayout, 
				device.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayout2))
			};

			erosionPipelineSimulate.Description.ResourceLayouts = new ResourceLayout[]
			{
				generatorData.ResourceLayout,
				device.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayout2))
			};
			
			erosionPipelineClear.Description.ResourceLayouts = new ResourceLayout[]
			{
				generatorData.ResourceLayout,
				device.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(resourceLayout2))
			};

			// The shaders are read as precompiled byte code from embedded resources named by
			// shaderFolder plus the file name.
			var spawnShaderSource = ResourceHelper.GetBytesFromResource(shaderFolder + "FIST_Spawn.comp");
			ManagedShader.FromByteCodeFile(spawnShaderSource, erosionPipelineSpawn);

			var simShaderSource = ResourceHelper.GetBytesFromResource(shaderFolder + "FIST_Moving.comp");
			ManagedShader.FromByteCodeFile(simShaderSource, erosionPipelineSimulate);

			var clearShaderSource = ResourceHelper.GetBytesFromResource(shaderFolder + "FIST_Clear.comp");
			ManagedShader.FromByteCodeFile(clearShaderSource, erosionPipelineClear);

			initialized = true;
		}

		public override void Begin(GeneratorData data)
		{
			base.Begin(data);

			// InitSim reads generatorData.ResourceLayout, so it runs after base.Begin.
			InitSim();
			// Set when a texture is reallocated, the rain map is dropped or the particle buffer
			// grows; resource sets hold fixed resource references, so any of these forces a
			// rebuild below.
			var assign = false;

			// Init Textures

			AssignTexture(ref indexTexture0, PixelFormat.R32_UInt, data, ref assign, "TerrainIndex0");
			AssignTexture(ref indexTexture1, PixelFormat.R32_UInt, data, ref assign, "TerrainIndex1");
			AssignTexture(ref streamMap0, PixelFormat.R32_UInt, data, ref assign, "StreamMap0");
			AssignTexture(ref streamMap1, PixelFormat.R32_UInt, data, ref assign, "StreamMap1");

			if (UseRainMap)
			{
				AssignTexture(ref erosionMap, PixelFormat.R32_Float, data, ref assign, "RainMap");

				// create the distribution once
				if (erosionMapDistributionSettings == null)
				{
					erosionMapDistributionSettings = new DistributionSettings();
					erosionMapDistributionSettings.RootDistribution = RainMap;
					erosionMapDistributionSettings.Load(generatorData.CommandList);
				}
			}
			else if (erosionMap != null)
			{
				erosionMapDistributionSettings.Unload();
				erosionMapDistributionSettings = null;
				assign = true;
				erosionMap = null;
			}


			totalDrops = CalcTotalDrops(generatorData.StepSize, generatorData.StepIndex);


			// The buffer only grows, to at least 1024 elements: 500 drops allocate 1024, and a
			// later smaller count keeps the larger buffer.
			if(particleBuffer.Data == null || (particleBuffer.Data?.Length ?? -1) < totalDrops)
			{
				particleBuffer.Data = new ParticleData[IntExtensions.Max(totalDrops, 1024)];
				particleBuffer.Update(null);
				assign = true;
			}

			if (assign)
			{
				var device = WorldCreator.Renderer.Graphics;
				// Waits for queued GPU work before disposing the old resource set so no pending
				// command still uses it.
				WorldCreator.Renderer.FlushCommandsAndWait(data.CommandList, true);

				resourceSetParticles?.Dispose();

				resourceSetParticles = device.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
						erosionPipelineSimulate.Description.ResourceLayouts[1],
						dataBuffer.DeviceBuffer,
						indexTexture0,
						indexTexture1,
						particleBuffer.DeviceBuffer,
						streamMap0,
						streamMap1,
						erosionMap ?? WorldCreator.Renderer.WhiteTexture
				));
			}

			dataBuffer.Data.TotalDrops = totalDrops;
			// Iterations are capped by the step size and truncated: MaxLength 300 on a 256 step
			// gives 256.
			dataBuffer.Data.ClampedLength = (int)FloatExtensions.Min(MaxLength, data.StepSize);
			dataBuffer.Data.Delta2 = Delta;
			dataBuffer.Data.InitialWater2 = InitialWater;
			dataBuffer.Data.WaterEliminationThreshold2 = WaterEliminationThreshold;
			dataBuffer.Data.TransportRate2 = TransportRate;
			dataBuffer.Data.ErosionStrength2 = ErosionStrength;
			dataBuffer.Data.ErosionMultiplier2 = ErosionMultiplier;
			dataBuffer.Data.DepositionMultiplier2 = DepositionMultiplier;
			dataBuffer.Data.Evaporation3 = Evaporation;
			dataBuffer.Data.SmoothEnabled = Smooth ? 1 : 0;
			dataBuffer.Data.SedimentLoss3 = SedimentLoss;
			// Angles are entered in degrees and sent to the shader in radians; the booleans go as
			// 0 or 1 ints.
			dataBuffer.Data.WindAngle = FloatExtensions.DegreesToRadians(WindDir);
			dataBuffer.Data.WindStrength3 = WindStrength;
			dataBuffer.Data.FlowAngle = FloatExtensions.DegreesToRadians(FlowRotation);
			dataBuffer.Data.RandomAngle = FloatExtensions.DegreesToRadians(RandomRotation);
			dataBuffer.Data.RainMapEnabled = UseRainMap ? 1 : 0;
			dataBuffer.Data.Inertia2 = Inertia;
			dataBuffer.Data.Scale = 1f;
			dataBuffer.Data.RiverForming2 = RiverForming;
			dataBuffer.Data.StepSize3 = StepSize;
		}

		public override IEnumerable<float> Process()
		{
			foreach (var i in ProcessGPU())
				yield return i;
		}

		public IEnumerable<float> ProcessGPU()
		{
			// With zero iterations the loop is skipped and only the finalize pass runs.
			int steps = dataBuffer.Data.ClampedLength;

			// Texture1 and TextureTmp both start as copies of the input heightmap Texture0.
			generatorData.CommandList.CopyTexture(generatorData.Texture0, generatorData.Texture1);
			generatorData.CommandList.CopyTexture(generatorData.Texture0, generatorData.TextureTmp);

			if (UseRainMap)
			{
				//RAIN AMOUNT MAP
				foreach (var i in GenerateHeatmap(erosionMap,  erosionMapDistributionSettings, erosionMapDistributionPipeline))
					yield return 0f;
			}

			// Preview pacing: factor = 8388608 / max(drops, stepSize²/4). With 4194304 drops at
			// stepSize 1024, factor is 2 and the terrain preview refreshes every ceil(30 × 2) = 60
			// iterations; the minimum interval is 1.
			var factor = 1024 * 1024 * 8 / (float)IntExtensions.Max(totalDrops, generatorData.StepSize * generatorData.StepSize/4);
			var updateCount = IntExtensions.Max(FloatExtensions.CeilInt(30f * factor), 1);


			for (int i = 0; i < steps; i++)
			{
				// XOR with the iteration index gives each iteration its own seed; the buffer is
				// re-uploaded through the command list so the change applies before the dispatches
				// below.
				dataBuffer.Data.Seed4 = (int)Seed ^ i;
				dataBuffer.Data.Iteration = i;
				dataBuffer.Update(generatorData.CommandList);

				generatorData.CommandList.SetPipeline(erosionPipelineClear);
				generatorData.CommandList.SetComputeResourceSet(0u, generatorData.ResourceSet);
				generatorData.CommandList.SetComputeResourceSet(1u, resourceSetParticles);
				// One 16×16 group per tile of the step: stepSize 1024 gives 64×64 groups.
				var dispatchSize = FloatExtensions.CeilUInt(generatorData.StepSize / 16f);
				generatorData.CommandList.Dispatch(dispatchSize, dispatchSize, 1);
				

				// Droplets are spawned only on the first iteration; later iterations keep
				// simulating the particles stored in the buffer.
				if (i == 0)
				{
					generatorData.CommandList.SetPipeline(erosionPipelineSpawn);
					generatorData.CommandList.SetComputeResourceSet(0u, generatorData.ResourceSet);
					generatorData.CommandList.SetComputeResourceSet(1u, resourceSetParticles);
					// ceil(drops / 256) groups: 4194304 drops give 16384 groups, and zero drops
					// give none.
					generatorData.CommandList.Dispatch(FloatExtensions.CeilUInt(totalDrops / (float)GetKernelSize()), 1, 1);
				}

				generatorData.CommandList.SetPipeline(erosionPipelineSimulate);
				generatorData.CommandList.SetComputeResourceSet(0u, generatorData.ResourceSet);
				generatorData.CommandList.SetComputeResourceSet(1u, resourceSetParticles);
				generatorData.CommandList.Dispatch(FloatExtensions.CeilUInt(totalDrops / (float)GetKernelSize()), 1, 1);

				// Copies this iteration's height and index results into the textures the next
				// iteration reads.
				generatorData.CommandList.CopyTexture(generatorData.Texture1, generatorData.TextureTmp);
				generatorData.CommandList.CopyTexture(indexTexture1, indexTexture0);
				// Steps of 256 or smaller run the whole loop without intermediate progress
				// reports.
				if (generatorData.StepSize <= 256) continue;

				if (WorldCreator.User.UpdateTerrainWhileGenerating)
				{
					if (i % updateCount == 0)
					{
						// The preview needs finished GPU results, so commands are flushed, the
						// terrain is updated from Texture1, and recording restarts with Begin
						// before progress is yielded.
						WorldCreator.Renderer.FlushCommandsAndWait(generatorData.CommandList, true);
						WorldCreator.Generator.UpdateTerrain(generatorData.StepSize, generatorData.Texture1);
						WorldCreator.SceneView.Reset(true);
						generatorData.CommandList.Begin();
						yield return i / (float)steps;
					}
				}
				else
				{
					// Progress pacing without preview: the product is computed in long so it
					// cannot overflow int. Example: 512 iterations × 4194304 drops = 2^31 gives
					// factor 2 and a report every 200 iterations; iteration 0 never reports.
					var cellCount = (long)dataBuffer.Data.ClampedLength * (long)totalDrops;
					var totalCells = 4294967296L;
					var factor2 = (float)(totalCells / (double)cellCount);
					var updateCount2 = i > 0 ? FloatExtensions.CeilInt(100f * factor2) : 0;

					if (updateCount2 > 0 && i % updateCount2 == 0)
					{
						yield return i / (float)steps;
					}
				}
			}

			// Strength is the level percentage times the general percentage: 50 and 80 give 0.5 ×
			// 0.8 = 0.4.
			finalizePipeline.DataBuffer.Data.Strength = LevelStep[generatorData.StepIndex] * 0.01f * GeneralStrength *
														   0.01f;
			finalizePipeline.Dispatch(generatorData);

			yield return 0.99f;
		}

		/// <summary>
		/// Uses the pipelines created by InitSim, so Begin must have run at least once before this.
		/// </summary>
		public override void Rebuild()
		{
			erosionPipelineSimulate.Rebuild();
			erosionPipelineSpawn.Rebuild();
			erosionPipelineClear.Rebuild();
		}

		public override void Dispose()
		{
			base.Dispose();

			// The pipelines exist only after InitSim, hence the null-conditional calls.
			erosionPipelineSimulate?.Dispose();
			erosionPipelineSpawn?.Dispose();
			erosionPipelineClear?.Dispose();
			finalizePipeline?.ReleaseResources();
		}

		/// <summary>
		/// Compiles a shader to SPIR-V and writes it under outputFolder with a .spv extension,
		/// creating the folder as needed: "FIST_Moving.comp" becomes "FIST_Moving.spv".
		/// </summary>
		private void CompileAndSaveShader(string shader)
		{
			var inputPath = shaderFolder + shader;
			var shaderObject = ManagedShader.FromFile(inputPath);
			var outputPath = outputFolder + Path.ChangeExtension(shader, ".spv");
			Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
			File.WriteAllBytes(outputPath, shaderObject.CompileToSpirv(ShaderStages.Compute, Path.GetFileNameWithoutExtension(shader)));
		}

		/// <summary>
		/// Writes the finalize shader and all three erosion shaders.
		/// </summary>
		public override void CompileAndSave()
		{
			finalizePipeline.SaveCompiledShader();

			CompileAndSaveShader("FIST_Clear.comp");
			CompileAndSaveShader("FIST_Moving.comp");
			CompileAndSaveShader("FIST_Spawn.comp");	
		}
		
	}
}
