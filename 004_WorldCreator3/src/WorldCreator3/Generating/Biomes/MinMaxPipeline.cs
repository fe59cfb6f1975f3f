/*
 * Builds a mip chain of two-channel float values from a heightmap, one compute dispatch per level.
 * Initialize creates the two pipelines and has to run before Rebuild, which reads their resource
 * layout. Rebuild sizes the texture to the heightmap and creates one view per mip and one resource
 * set per level. Update then records the dispatches. The first set reads the heightmap and writes
 * level 0 through a separate first-pass shader, and every later set reads level i-1 and writes
 * level i.
 */
using System;
using System.Collections.Generic;
using Veldrid;
using WorldCreator3.Render;
using WorldCreator3.Util;
using WorldCreator3.Util.Helpers;
using Dispatch;

namespace WorldCreator3.Generating.Biomes;

/// <summary>
/// Pipeline which generates mipmap levels of MIN - MAX values of a heightmap.
/// </summary>
public class MinMaxPipeline : IDisposable
{
	// Pipelines
	private ManagedComputePipeline fistPassPipeline;
	/// <summary>
	/// Used for every level after the first; fistPassPipeline handles only heightmap to level 0.
	/// </summary>
	private ManagedComputePipeline pipeline;

	// DATA
	/// <summary>
	/// Mipmap Texture Views which can be used to see the mipmaps.
	/// </summary>
	private readonly List<TextureView> MinMaxTextureViews;

	/// <summary>
	/// ResourceSets which are used by the pipelines
	/// </summary>
	private readonly List<ResourceSet> ResourceSets;

	/// <summary>
	/// Texture on which the MIP maps will be generated
	/// </summary>
	private Texture tmp;

	public void Initialize()
	{
		Veldrid.GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
		string path = WorldCreator.DataPath + Strings2.StringLookup.Decode2(-506624799 ^ -506677115);

		pipeline = new ManagedComputePipeline();
		pipeline.Description.ThreadGroupSizeX = 32;
		pipeline.Description.ThreadGroupSizeY = 32;
		pipeline.Description.ThreadGroupSizeZ = 1;

		pipeline.Description.ResourceLayouts = new ResourceLayout[] {
			graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
				new ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(-2036318166 ^ -2036266042), ResourceKind.TextureReadOnly, ShaderStages.Compute),
				new ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(-1228866837 ^ -1228820195), ResourceKind.TextureReadWrite, ShaderStages.Compute)
			)),
		};

		fistPassPipeline = new ManagedComputePipeline();
		// Shares the thread group size and layout, so every resource set fits both pipelines.
		fistPassPipeline.Description = pipeline.Description;

		ResourceHelper.LoadCompilableComputeShader(path + Strings2.StringLookup.Decode2(245594403 << 3 ^ 1964672280), pipeline);
		ResourceHelper.LoadCompilableComputeShader(path + Strings2.StringLookup.Decode2(unchecked(-837591205 + 1527287180) ^ 689610953), fistPassPipeline);

		pipeline.Rebuild();
		fistPassPipeline.Rebuild();
	}

	/// <summary>
	/// The last view is the smallest mip level. The list stays empty until Rebuild runs, so reading
	/// this earlier throws.
	/// </summary>
	public TextureView MinMaxTexture => MinMaxTextureViews[^1];
	public Texture MinMaxRealTexture => tmp;

	/// <summary>
	/// Rebuild the resource sets and textures, only call when heightmap resolution is different
	/// </summary>
	public void Rebuild(Texture heightMap)
	{
		ResourceFactory factory = WorldCreator.Renderer.Graphics.ResourceFactory;
		foreach (TextureView textureView in MinMaxTextureViews)
		{
			textureView.Dispose();
		}
		MinMaxTextureViews.Clear();
		foreach (ResourceSet resourceSet in ResourceSets)
		{
			resourceSet.Dispose();
		}
		ResourceSets.Clear();
		tmp?.Dispose();
		uint width;
		uint height;
		width = heightMap.Width;
		height = heightMap.Height;
		// Mip count comes from TextureHelper.ComputeMipLevels for the heightmap size, and the loop
		// below sizes views and sets from tmp.MipLevels.
		tmp = factory.CreateTexture(new TextureDescription(width, height, 1, TextureHelper.ComputeMipLevels(width, height), 1, PixelFormat.R32_G32_Float, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
		for (int i = 0; i < tmp.MipLevels; i++)
		{
			MinMaxTextureViews.Add(factory.CreateTextureView(new TextureViewDescription(tmp, tmp.Format, (uint)i, 1, 0, 1)));
			if (i > 0)
			{
				// The set for level i reads the view of level i-1 and writes level i, giving
				// MipLevels - 1 such sets after the loop.
				ResourceSets.Add(factory.CreateResourceSet(new ResourceSetDescription(pipeline.Description.ResourceLayouts[0], MinMaxTextureViews[i - 1], MinMaxTextureViews[i])));
			}
		}
		// Inserted at index 0 so the heightmap-to-level-0 set comes first, leaving ResourceSets[i]
		// as the set that writes level i.
		ResourceSets.Insert(0, factory.CreateResourceSet(new ResourceSetDescription(pipeline.Description.ResourceLayouts[0], heightMap, MinMaxTextureViews[0])));
	}

	/// <summary>
	/// Update the texture view
	/// </summary>
	public void Update(CommandList cl, Texture? tex = null)
	{
		// tex only supplies the starting width and height for dispatch counts; the bound textures
		// remain those chosen in Rebuild.
		tex ??= tmp;
		uint width = tex.Width;
		uint height = tex.Height;
		cl.SetPipeline(fistPassPipeline);
		for (int i = 0; i < ResourceSets.Count; i++)
		{
			cl.SetComputeResourceSet(0, ResourceSets[i]);
			// Counts follow each level's halved size: a 1024 by 512 texture gives 32 by 16 groups,
			// then 16 by 8, then 8 by 4.
			cl.Dispatch(FloatExtensions.CeilUInt((float)width / 32f), FloatExtensions.CeilUInt((float)height / 32f), 1);
			// After the level 0 dispatch, switch to the shader used for all later levels.
			if (i == 0) cl.SetPipeline(pipeline);
			width >>= 1;
			height >>= 1;
		}
		// A single barrier after all levels, so later work in cl sees the finished chain.
		cl.Barrier(Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkAccessFlags.VK_ACCESS_SHADER_READ_BIT | Vulkan.VkAccessFlags.VK_ACCESS_SHADER_WRITE_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT, Vulkan.VkPipelineStageFlags.VK_PIPELINE_STAGE_COMPUTE_SHADER_BIT);
	}

	public void Dispose()
	{
		fistPassPipeline?.Dispose();
		pipeline?.Dispose();
		tmp?.Dispose();
	}

	public MinMaxPipeline()
	{
		MinMaxTextureViews = new List<TextureView>();
		ResourceSets = new List<ResourceSet>();
	}
}
