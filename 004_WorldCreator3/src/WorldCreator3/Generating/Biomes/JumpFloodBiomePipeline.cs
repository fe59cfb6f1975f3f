/*
 * Builds per-biome distance data on the GPU. For each active biome it runs a seeding compute pass,
 * then nine propagation passes with a halving step from 256 down to 1, then a final pass that
 * binds the caller's texture. Pipelines and layouts are created lazily on the first call. Two
 * R32_G32_UInt scratch textures sized to the final terrain resolution are recreated whenever that
 * resolution changes. Two resource sets swap the scratch textures between read and write roles so
 * each pass reads the previous pass's output, and a third set binds the caller's texture. One
 * constant buffer carries resolution, step and biome index and is re-uploaded before each
 * dispatch.
 */
using Veldrid;
using WorldCreator3.Render;
using WorldCreator3.Util;
using System;
using WorldCreator3.Util.Helpers;
using WorldCreator3.Settings;
using System.Linq;
using WorldCreator3.Core.Types;
using Dispatch;

namespace WorldCreator3.Generating.Biomes;

public class JumpFloodBiomePipeline
{
	/// <summary>
	/// Scratch pair: a pass bound through pingResourceSet reads tmp and writes tmp2, while
	/// pongResourceSet does the reverse.
	/// </summary>
	private Texture tmp;
	private Texture tmp2;

	private ManagedComputePipeline JumpFloodFirstPass;
	private ManagedComputePipeline JumpFloodPass;
	private ManagedComputePipeline JumpFloodLastPass;

	private ManagedConstantBuffer<BiomeFloodParams> paramsBuffer;

	private ManagedShader firstPassShader;
	private ManagedShader passShader;

	private ResourceSet biomeResourceSet;
	private ResourceSet pingResourceSet;
	private ResourceSet pongResourceSet;

	private bool initialized;

	/// <summary>
	/// Texture the biome resource set was last built for, compared by reference in
	/// GenerateDistanceFields.
	/// </summary>
	private Veldrid.Texture lastBiomeDistanceFields;

	/// <summary>
	/// Builds two layouts. A three-slot layout (read-only texture, read-write texture, uniform
	/// buffer) is used by every pass at set 0. A one-slot read-write layout is used at set 1 by the
	/// first and last passes only. The last pass reuses the first pass's layout array, which is why
	/// both can bind biomeResourceSet at set 1.
	/// </summary>
	private void Initialize()
	{
		Veldrid.GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
		string text = WorldCreator.DataPath + Strings2.StringLookup.Decode2(-2101724385 ^ -2101672069);
		paramsBuffer = new ManagedConstantBuffer<BiomeFloodParams>();
		Veldrid.ResourceLayout dynamicLayout = graphics.ResourceFactory.CreateResourceLayout(new Veldrid.ResourceLayoutDescription(new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(2048674437 ^ 2048748097), Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute)));
		Veldrid.ResourceLayout textureLayout = graphics.ResourceFactory.CreateResourceLayout(new Veldrid.ResourceLayoutDescription(new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(412488381 ^ 412572527), Veldrid.ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute), new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(-102642058 ^ -102725040), Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute), new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(-2036318166 ^ -2036323298), Veldrid.ResourceKind.UniformBuffer, Veldrid.ShaderStages.Compute)));
		JumpFloodFirstPass = new ManagedComputePipeline();
		// Each thread group spans 32 by 32 texels, matching the divide-by-32 dispatch counts in
		// GenerateDistanceFields.
		JumpFloodFirstPass.Description.ThreadGroupSizeX = 32u;
		JumpFloodFirstPass.Description.ThreadGroupSizeY = 32u;
		JumpFloodFirstPass.Description.ThreadGroupSizeZ = 1u;
		JumpFloodFirstPass.Description.ResourceLayouts = new Veldrid.ResourceLayout[2] { textureLayout, dynamicLayout };
		firstPassShader = ResourceHelper.LoadCompilableComputeShader(text + Strings2.StringLookup.Decode2(~-626251238 ^ 626170891), JumpFloodFirstPass);
		JumpFloodFirstPass.Rebuild();
		JumpFloodPass = new ManagedComputePipeline();
		JumpFloodPass.Description.ThreadGroupSizeX = 32u;
		JumpFloodPass.Description.ThreadGroupSizeY = 32u;
		JumpFloodPass.Description.ThreadGroupSizeZ = 1u;
		JumpFloodPass.Description.ResourceLayouts = new Veldrid.ResourceLayout[1] { textureLayout };
		passShader = ResourceHelper.LoadCompilableComputeShader(text + Strings2.StringLookup.Decode2(1756066706 ^ 1755986346), JumpFloodPass);
		JumpFloodPass.Rebuild();
		JumpFloodLastPass = new ManagedComputePipeline();
		JumpFloodLastPass.Description.ThreadGroupSizeX = 32u;
		JumpFloodLastPass.Description.ThreadGroupSizeY = 32u;
		JumpFloodLastPass.Description.ThreadGroupSizeZ = 1u;
		JumpFloodLastPass.Description.ResourceLayouts = JumpFloodFirstPass.Description.ResourceLayouts;
		ResourceHelper.LoadCompilableComputeShader(text + Strings2.StringLookup.Decode2(1386938759 ^ 1386892039), JumpFloodLastPass);
		JumpFloodLastPass.Rebuild();
		initialized = true;
	}

	/// <summary>
	/// Only records commands into cl. With no active biomes nothing is dispatched, though the
	/// scratch textures and resource sets are still prepared.
	/// </summary>
	public void GenerateDistanceFields(Veldrid.CommandList cl, Veldrid.Texture biomeDistanceFields)
	{
		if (!initialized)
		{
			Initialize();
		}
		Biome rootBiome = WorldCreator.Properties.BiomeSettings.RootBiome;
		Biome[] array = rootBiome.GetActiveBiomes(false, true).ToArray();
		Veldrid.GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
		StoreVector2<uint> finalTerrainResolution = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
		// Reference comparison, so a different texture object forces new resource sets even when
		// the size is unchanged.
		bool flag = (object)lastBiomeDistanceFields != biomeDistanceFields;
		if (tmp == null || tmp.Width != finalTerrainResolution.X || tmp.Height != finalTerrainResolution.Y)
		{
			// Waits for queued GPU work before the old scratch textures, and sets bound to them,
			// are disposed.
			WorldCreator.Renderer.FlushCommandsAndWait();
			tmp?.Dispose();
			tmp2?.Dispose();
			Veldrid.TextureDescription description = new Veldrid.TextureDescription
			{
				Width = finalTerrainResolution.X,
				Height = finalTerrainResolution.Y,
				ArrayLayers = 1u,
				Depth = 1u,
				Format = Veldrid.PixelFormat.R32_G32_UInt,
				MipLevels = 1u,
				SampleCount = Veldrid.TextureSampleCount.Count1,
				Type = Veldrid.TextureType.Texture2D,
				Usage = Veldrid.TextureUsage.Storage | Veldrid.TextureUsage.Sampled
			};
			tmp = graphics.ResourceFactory.CreateTexture(description);
			tmp2 = graphics.ResourceFactory.CreateTexture(description);
			paramsBuffer.Update(cl);
			// New textures invalidate every existing resource set, so a rebuild is forced here.
			flag = true;
			lastBiomeDistanceFields = biomeDistanceFields;
		}
		if (flag)
		{
			WorldCreator.Renderer.FlushCommandsAndWait();
			pingResourceSet?.Dispose();
			// Ping binds tmp as the read-only input and tmp2 as the writable output, and pong
			// swaps them. Both use the same three-slot layout, so either fits set 0 of any pass.
			pingResourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(JumpFloodFirstPass.Description.ResourceLayouts[0], new Veldrid.BindableResource[3] { tmp, tmp2, paramsBuffer.DeviceBuffer }));
			pongResourceSet?.Dispose();
			pongResourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(JumpFloodPass.Description.ResourceLayouts[0], new Veldrid.BindableResource[3] { tmp2, tmp, paramsBuffer.DeviceBuffer }));
			biomeResourceSet?.Dispose();
			biomeResourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(JumpFloodFirstPass.Description.ResourceLayouts[1], new Veldrid.BindableResource[1] { biomeDistanceFields }));
		}
		// Set once per call; only BiomeIndex and JumpStep change inside the loops.
		paramsBuffer.Data.Resolution = new StoreVector2<uint>(finalTerrainResolution.X, finalTerrainResolution.Y);
		for (int i = 0; i < array.Length; i++)
		{
			paramsBuffer.Data.BiomeIndex = (uint)array[i].BiomeIndex;
			paramsBuffer.Update(cl);
			// Seeding pass for the current biome: set 1 holds the caller's texture, and the ping
			// set makes it write tmp2.
			cl.SetPipeline(JumpFloodFirstPass);
			cl.SetComputeResourceSet(0u, pingResourceSet);
			cl.SetComputeResourceSet(1u, biomeResourceSet);
			// Group counts round up, e.g. a width of 1000 gives ceil(31.25) = 32 groups, which is
			// 1024 threads across and 24 more than there are columns.
			cl.Dispatch(FloatExtensions.CeilUInt((float)finalTerrainResolution.X / 32f), FloatExtensions.CeilUInt((float)finalTerrainResolution.Y / 32f), 1u);
			cl.SetPipeline(JumpFloodPass);
			// The pass count is fixed: steps 256, 128, ..., 1 give nine dispatches whatever the
			// terrain resolution.
			int steps = 8;
			for (int num = steps; num >= 0; num--)
			{
				paramsBuffer.Data.JumpStep = 1u << num;
				paramsBuffer.Update(cl);
				cl.SetPipeline(JumpFloodPass);
				// Parity picks the direction. At num 8 (step 256) pong reads the tmp2 just written
				// by the seeding pass and writes tmp. At num 7 ping reads tmp and writes tmp2, and
				// so on, so num 0 leaves the result in tmp.
				cl.SetComputeResourceSet(0u, (num % 2 == 0) ? pongResourceSet : pingResourceSet);
				// Placed before each dispatch so the previous pass's writes are visible to this
				// pass's reads.
				cl.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
				cl.Dispatch(FloatExtensions.CeilUInt((float)finalTerrainResolution.X / 32f), FloatExtensions.CeilUInt((float)finalTerrainResolution.Y / 32f), 1u);
			}
			cl.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
			cl.SetPipeline(JumpFloodLastPass);
			// With steps = 8 this selects ping, which reads tmp, where the num 0 pass left its
			// output.
			cl.SetComputeResourceSet(0u, (steps % 2 == 1) ? pongResourceSet : pingResourceSet);
			cl.SetComputeResourceSet(1u, biomeResourceSet);
			cl.Dispatch(FloatExtensions.CeilUInt((float)finalTerrainResolution.X / 32f), FloatExtensions.CeilUInt((float)finalTerrainResolution.Y / 32f), 1u);
			// Makes this biome's output visible to later work in cl, including the next biome's
			// seeding pass.
			cl.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
		}
	}

	public JumpFloodBiomePipeline()
	{
		initialized = false;
	}

	/// <summary>
	/// Constant buffer contents shared by all three passes; as a uniform block, its field order and
	/// sizes have to agree with the shaders' declaration.
	/// </summary>
	private struct BiomeFloodParams
	{
		public StoreVector2<uint> Resolution;
		public uint JumpStep;
		public uint BiomeIndex;
	}
}
