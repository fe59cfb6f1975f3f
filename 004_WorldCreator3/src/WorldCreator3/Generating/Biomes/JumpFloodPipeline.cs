/*
 * Runs a seed pass, a chain of propagation passes with halving steps, and a final pass over a
 * square grid whose side is the generator's step size. The scratch textures are requested from
 * GeneratorData rather than created here. The pass count follows from the grid size:
 * round(log2(side)) + 1 propagation passes, starting at a step near the side length. Resource sets
 * are recreated only when a scratch texture or the data texture differs from the previous call.
 * The first pass's set is chosen by parity so the last propagation pass always writes tmp.
 */
using Veldrid;
using WorldCreator3.Render;
using WorldCreator3.Util;
using System;
using WorldCreator3.Util.Helpers;
using WorldCreator3.Core.Types;
using Dispatch;
using ChangeTracking;

namespace WorldCreator3.Generating.Biomes;

public class JumpFloodPipeline
{
	private Texture tmp;

	private Texture tmp2;

	private Texture lastDataTexture;

	private ManagedComputePipeline JumpFloodFirstPass;

	private ManagedComputePipeline JumpFloodPass;

	private ManagedComputePipeline JumpFloodLastPass;

	private ManagedConstantBuffer<FloodParams> paramsBuffer;

	private ManagedShader firstPassShader;

	private ManagedShader passShader;

	/// <summary>
	/// Binds the caller's data texture at set 1 for the first and last passes.
	/// </summary>
	private ResourceSet dataResourceSet;

	private ResourceSet pingResourceSet;

	private ResourceSet pongResourceSet;

	private bool initialized;

	private void Initialize()
	{
		Veldrid.GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
		string text = WorldCreator.DataPath + Strings2.StringLookup.Decode2(-1401546602 ^ -1401477902);
		paramsBuffer = new ManagedConstantBuffer<FloodParams>();
		Veldrid.ResourceLayout dynamicLayout = graphics.ResourceFactory.CreateResourceLayout(new Veldrid.ResourceLayoutDescription(new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(unchecked(-1053124272 + -1100315573) ^ 2141476163), Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute)));
		Veldrid.ResourceLayout textureLayout = graphics.ResourceFactory.CreateResourceLayout(new Veldrid.ResourceLayoutDescription(new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399863169), Veldrid.ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute), new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(unchecked(463806674 + -1740422763) ^ -1276565951), Veldrid.ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute), new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(-1710428029 ^ -1710449481), Veldrid.ResourceKind.UniformBuffer, Veldrid.ShaderStages.Compute)));
		JumpFloodFirstPass = new ManagedComputePipeline();
		JumpFloodFirstPass.Description.ThreadGroupSizeX = 32u;
		JumpFloodFirstPass.Description.ThreadGroupSizeY = 32u;
		JumpFloodFirstPass.Description.ThreadGroupSizeZ = 1u;
		JumpFloodFirstPass.Description.ResourceLayouts = new Veldrid.ResourceLayout[2] { textureLayout, dynamicLayout };
		firstPassShader = ResourceHelper.LoadCompilableComputeShader(text + Strings2.StringLookup.Decode2(1943450824 << 2 ^ -816080416), JumpFloodFirstPass);
		JumpFloodFirstPass.Rebuild();
		JumpFloodPass = new ManagedComputePipeline();
		JumpFloodPass.Description.ThreadGroupSizeX = 32u;
		JumpFloodPass.Description.ThreadGroupSizeY = 32u;
		JumpFloodPass.Description.ThreadGroupSizeZ = 1u;
		JumpFloodPass.Description.ResourceLayouts = new Veldrid.ResourceLayout[1] { textureLayout };
		passShader = ResourceHelper.LoadCompilableComputeShader(text + Strings2.StringLookup.Decode2(unchecked(-(240901326)) ^ -240818150), JumpFloodPass);
		JumpFloodPass.Rebuild();
		JumpFloodLastPass = new ManagedComputePipeline();
		JumpFloodLastPass.Description.ThreadGroupSizeX = 32u;
		JumpFloodLastPass.Description.ThreadGroupSizeY = 32u;
		JumpFloodLastPass.Description.ThreadGroupSizeZ = 1u;
		JumpFloodLastPass.Description.ResourceLayouts = JumpFloodFirstPass.Description.ResourceLayouts;
		ResourceHelper.LoadCompilableComputeShader(text + Strings2.StringLookup.Decode2(120757544 ^ 120837798), JumpFloodLastPass);
		JumpFloodLastPass.Rebuild();
		initialized = true;
	}

	/// <summary>
	/// Records into data.CommandList; submission is left to the caller.
	/// </summary>
	public void GenerateDistanceFields(GeneratorData data, Texture dataTexture)
	{
		if (!initialized)
		{
			Initialize();
		}
		Veldrid.GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
		Veldrid.CommandList commandList = data.CommandList;
		// Both sides come from StepSize, so the grid is always square.
		StoreVector2<uint> val = new StoreVector2<uint>((uint)data.StepSize, (uint)data.StepSize);
		// Each SetIfChanged call sits before the || so it still runs when changed is already true;
		// swapping the operands would let short-circuiting skip later assignments.
		bool changed = ChangeHelper.SetIfChanged(ref tmp, data.RequestTexture(val.X, val.Y, Veldrid.PixelFormat.R32_G32_UInt));
		changed = ChangeHelper.SetIfChanged(ref tmp2, data.RequestTexture(val.X, val.Y, Veldrid.PixelFormat.R32_G32_UInt)) || changed;
		changed = ChangeHelper.SetIfChanged(ref lastDataTexture, dataTexture) || changed;
		paramsBuffer.Data.Resolution = new StoreVector2<uint>(val.X, val.Y);
		paramsBuffer.Update(commandList);
		if (changed)
		{
			// Waits for queued GPU work before disposing sets that earlier recorded commands may
			// still reference.
			WorldCreator.Renderer.FlushCommandsAndWait();
			pingResourceSet?.Dispose();
			pingResourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(JumpFloodFirstPass.Description.ResourceLayouts[0], new Veldrid.BindableResource[3] { tmp, tmp2, paramsBuffer.DeviceBuffer }));
			pongResourceSet?.Dispose();
			pongResourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(JumpFloodPass.Description.ResourceLayouts[0], new Veldrid.BindableResource[3] { tmp2, tmp, paramsBuffer.DeviceBuffer }));
			dataResourceSet?.Dispose();
			dataResourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(JumpFloodFirstPass.Description.ResourceLayouts[1], new Veldrid.BindableResource[1] { dataTexture }));
		}
		// Exponent of the first jump step. 512 gives 9, so steps run from 512 down to 1 in ten
		// passes. A non-power-of-two such as 1000 has log2 of about 9.97, which rounds to 10 and
		// starts at 1024.
		int value = FloatExtensions.RoundInt(System.MathF.Log2((float)val.X));
		commandList.SetPipeline(JumpFloodFirstPass);
		// Parity keeps the chain aligned. For 9, the seed pass uses pong and writes tmp, which num
		// 9 then reads through ping. For 8, it uses ping and writes tmp2, which num 8 reads
		// through pong. Either way num 0 uses pong and leaves the result in tmp.
		commandList.SetComputeResourceSet(0u, (value % 2 == 1) ? pongResourceSet : pingResourceSet);
		commandList.SetComputeResourceSet(1u, dataResourceSet);
		commandList.Dispatch(FloatExtensions.CeilUInt((float)val.X / 32f), FloatExtensions.CeilUInt((float)val.Y / 32f), 1u);
		commandList.SetPipeline(JumpFloodPass);
		for (int num = value; num >= 0; num--)
		{
			paramsBuffer.Data.JumpStep = 1u << num;
			paramsBuffer.Update(commandList);
			commandList.SetPipeline(JumpFloodPass);
			commandList.SetComputeResourceSet(0u, (num % 2 == 0) ? pongResourceSet : pingResourceSet);
			// Placed before each dispatch so the seed pass or previous step has finished writing
			// what this step reads.
			commandList.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
			commandList.Dispatch(FloatExtensions.CeilUInt((float)val.X / 32f), FloatExtensions.CeilUInt((float)val.Y / 32f), 1u);
		}
		commandList.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
		commandList.SetPipeline(JumpFloodLastPass);
		// Always ping, which reads tmp, where num 0 wrote, thanks to the parity choice above.
		commandList.SetComputeResourceSet(0u, pingResourceSet);
		commandList.SetComputeResourceSet(1u, dataResourceSet);
		commandList.Dispatch(FloatExtensions.CeilUInt((float)val.X / 32f), FloatExtensions.CeilUInt((float)val.Y / 32f), 1u);
		// Makes the final pass's writes visible to compute work recorded after this call.
		commandList.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
	}

	public JumpFloodPipeline()
	{
		initialized = false;
	}

	/// <summary>
	/// Constant buffer contents for all three passes; unlike BiomeFloodParams it carries no biome
	/// index.
	/// </summary>
	private struct FloodParams
	{
		public StoreVector2<uint> Resolution;
		public uint JumpStep;
	}
}
