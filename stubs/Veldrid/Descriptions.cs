// Stand-in for the Veldrid library (not served by any registry): the description structs that the
// project fills in to create resources and pipelines. They are kept as given.
namespace Veldrid
{
	public struct TextureDescription
	{
		public uint Width, Height, Depth, MipLevels, ArrayLayers;
		public PixelFormat Format;
		public TextureUsage Usage;
		public TextureType Type;
		public TextureSampleCount SampleCount;

		public TextureDescription(uint width, uint height, uint depth, uint mipLevels, uint arrayLayers, PixelFormat format, TextureUsage usage, TextureType type, TextureSampleCount sampleCount = TextureSampleCount.Count1)
		{
			Width = width; Height = height; Depth = depth; MipLevels = mipLevels; ArrayLayers = arrayLayers;
			Format = format; Usage = usage; Type = type; SampleCount = sampleCount;
		}

		public static TextureDescription Texture2D(uint width, uint height, uint mipLevels, uint arrayLayers, PixelFormat format, TextureUsage usage)
			=> new TextureDescription(width, height, 1, mipLevels, arrayLayers, format, usage, TextureType.Texture2D);
	}

	public struct TextureViewDescription
	{
		public Texture Target;
		public PixelFormat? Format;
		public uint BaseMipLevel, MipLevels, BaseArrayLayer, ArrayLayers;

		public TextureViewDescription(Texture target)
			: this(target, null, 0, target.MipLevels, 0, target.ArrayLayers) { }

		public TextureViewDescription(Texture target, PixelFormat? format, uint baseMipLevel, uint mipLevels, uint baseArrayLayer, uint arrayLayers)
		{
			Target = target; Format = format; BaseMipLevel = baseMipLevel; MipLevels = mipLevels;
			BaseArrayLayer = baseArrayLayer; ArrayLayers = arrayLayers;
		}
	}

	public struct BufferDescription
	{
		public uint SizeInBytes;
		public BufferUsage Usage;
		public uint StructureByteStride;
		public bool RawBuffer;

		public BufferDescription(uint sizeInBytes, BufferUsage usage, uint structureByteStride = 0)
		{
			SizeInBytes = sizeInBytes; Usage = usage; StructureByteStride = structureByteStride; RawBuffer = false;
		}
	}

	public struct SamplerDescription
	{
		public SamplerAddressMode AddressModeU, AddressModeV, AddressModeW;
		public SamplerFilter Filter;
		public ComparisonKind? ComparisonKind;
		public uint MaximumAnisotropy, MinimumLod, MaximumLod;
		public int LodBias;
		public SamplerBorderColor BorderColor;

		public SamplerDescription(SamplerAddressMode addressModeU, SamplerAddressMode addressModeV, SamplerAddressMode addressModeW, SamplerFilter filter,
			ComparisonKind? comparisonKind, uint maximumAnisotropy, uint minimumLod, uint maximumLod, int lodBias, SamplerBorderColor borderColor)
		{
			AddressModeU = addressModeU; AddressModeV = addressModeV; AddressModeW = addressModeW; Filter = filter;
			ComparisonKind = comparisonKind; MaximumAnisotropy = maximumAnisotropy; MinimumLod = minimumLod;
			MaximumLod = maximumLod; LodBias = lodBias; BorderColor = borderColor;
		}

		public static readonly SamplerDescription Point = new SamplerDescription(SamplerAddressMode.Wrap, SamplerAddressMode.Wrap, SamplerAddressMode.Wrap,
			SamplerFilter.MinPoint_MagPoint_MipPoint, null, 0, 0, uint.MaxValue, 0, SamplerBorderColor.TransparentBlack);
		public static readonly SamplerDescription Linear = new SamplerDescription(SamplerAddressMode.Wrap, SamplerAddressMode.Wrap, SamplerAddressMode.Wrap,
			SamplerFilter.MinLinear_MagLinear_MipLinear, null, 0, 0, uint.MaxValue, 0, SamplerBorderColor.TransparentBlack);
	}

	public struct ResourceLayoutElementDescription
	{
		public string Name;
		public ResourceKind Kind;
		public ShaderStages Stages;
		public ResourceLayoutElementOptions Options;
		public uint TextureCount;

		public ResourceLayoutElementDescription(string name, ResourceKind kind, ShaderStages stages)
			: this(name, kind, stages, ResourceLayoutElementOptions.None) { }

		public ResourceLayoutElementDescription(string name, ResourceKind kind, ShaderStages stages, ResourceLayoutElementOptions options)
		{
			Name = name; Kind = kind; Stages = stages; Options = options; TextureCount = 1;
		}

		// An array of textures bound at one slot.
		public ResourceLayoutElementDescription(string name, ResourceKind kind, ShaderStages stages, uint textureCount)
			: this(name, kind, stages, ResourceLayoutElementOptions.None) => TextureCount = textureCount;
	}

	public struct ResourceLayoutDescription
	{
		public ResourceLayoutElementDescription[] Elements;
		public ResourceLayoutDescription(params ResourceLayoutElementDescription[] elements) => Elements = elements;
	}

	public struct ResourceSetDescription
	{
		public ResourceLayout Layout;
		public BindableResource[] BoundResources;

		public ResourceSetDescription(ResourceLayout layout, params BindableResource[] boundResources)
		{
			Layout = layout; BoundResources = boundResources;
		}
	}

	public struct ShaderDescription
	{
		public ShaderStages Stage;
		public byte[] ShaderBytes;
		public string EntryPoint;

		public ShaderDescription(ShaderStages stage, byte[] shaderBytes, string entryPoint)
		{
			Stage = stage; ShaderBytes = shaderBytes; EntryPoint = entryPoint;
		}
	}

	public struct SpecializationConstant
	{
		public uint ID;
		public ulong Data;

		public SpecializationConstant(uint id, bool value) { ID = id; Data = value ? 1u : 0u; }
		public SpecializationConstant(uint id, uint value) { ID = id; Data = value; }
	}

	public struct ComputePipelineDescription
	{
		public Shader ComputeShader;
		public ResourceLayout[] ResourceLayouts;
		public uint ThreadGroupSizeX, ThreadGroupSizeY, ThreadGroupSizeZ;
		public SpecializationConstant[] Specializations;
	}

	public struct BlendStateDescription
	{
		/// <summary>
		/// All three presets are the default value here, so they are equal; in Veldrid they differ,
		/// SingleDisabled turning blending off and SingleAlphaBlend blending by source alpha.
		/// </summary>
		public static readonly BlendStateDescription SingleDisabled = new BlendStateDescription();
		public static readonly BlendStateDescription SingleOverrideBlend = new BlendStateDescription();
		public static readonly BlendStateDescription SingleAlphaBlend = new BlendStateDescription();
	}

	public struct DepthStencilStateDescription
	{
		public bool DepthTestEnabled, DepthWriteEnabled;
		public ComparisonKind DepthComparison;

		public DepthStencilStateDescription(bool depthTestEnabled, bool depthWriteEnabled, ComparisonKind comparisonKind)
		{
			DepthTestEnabled = depthTestEnabled; DepthWriteEnabled = depthWriteEnabled; DepthComparison = comparisonKind;
		}

		public static readonly DepthStencilStateDescription Disabled = new DepthStencilStateDescription(false, false, ComparisonKind.Always);
	}

	public struct RasterizerStateDescription
	{
		public FaceCullMode CullMode;
		public PolygonFillMode FillMode;
		public FrontFace FrontFace;
		public bool DepthClipEnabled, ScissorTestEnabled;

		public RasterizerStateDescription(FaceCullMode cullMode, PolygonFillMode fillMode, FrontFace frontFace, bool depthClipEnabled, bool scissorTestEnabled)
		{
			CullMode = cullMode; FillMode = fillMode; FrontFace = frontFace; DepthClipEnabled = depthClipEnabled; ScissorTestEnabled = scissorTestEnabled;
		}
	}

	/// <summary>
	/// Has no fields here, unlike Veldrid, where an element carries a name, semantic, format and
	/// offset, so a vertex layout built from these describes no inputs.
	/// </summary>
	public struct VertexElementDescription { }

	public struct VertexLayoutDescription
	{
		public VertexElementDescription[] Elements;
		public VertexLayoutDescription(params VertexElementDescription[] elements) => Elements = elements;
	}

	public struct ShaderSetDescription
	{
		public VertexLayoutDescription[] VertexLayouts;
		public Shader[] Shaders;

		public ShaderSetDescription(VertexLayoutDescription[] vertexLayouts, Shader[] shaders)
		{
			VertexLayouts = vertexLayouts; Shaders = shaders;
		}
	}

	public struct OutputAttachmentDescription
	{
		public PixelFormat Format;
		public OutputAttachmentDescription(PixelFormat format) => Format = format;
	}

	public struct OutputDescription
	{
		public OutputAttachmentDescription? DepthAttachment;
		public OutputAttachmentDescription[] ColorAttachments;

		public OutputDescription(OutputAttachmentDescription? depthAttachment, params OutputAttachmentDescription[] colorAttachments)
		{
			DepthAttachment = depthAttachment; ColorAttachments = colorAttachments;
		}
	}

	public struct GraphicsPipelineDescription
	{
		public BlendStateDescription BlendState;
		public DepthStencilStateDescription DepthStencilState;
		public RasterizerStateDescription RasterizerState;
		public PrimitiveTopology PrimitiveTopology;
		public ShaderSetDescription ShaderSet;
		public ResourceLayout[] ResourceLayouts;
		public OutputDescription Outputs;
	}

	public struct FramebufferDescription
	{
		public Texture DepthTarget;
		public Texture[] ColorTargets;

		public FramebufferDescription(Texture depthTarget, params Texture[] colorTargets)
		{
			DepthTarget = depthTarget; ColorTargets = colorTargets;
		}
	}
}
