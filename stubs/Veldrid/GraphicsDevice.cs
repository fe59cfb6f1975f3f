// Stand-in for the Veldrid library (not served by any registry): a graphics device for a GPU that
// this machine lacks. Resources live in memory; updates, copies, Map/Unmap and readback move real
// bytes. Shaders are not compiled and dispatches and draws compute nothing.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Veldrid
{
	public class GraphicsDeviceOptions
	{
		public Func<string[], int> SelectDeviceCallback;
		/// <summary>
		/// The debug flag is dropped here, unlike Veldrid, where it turns on the backend's
		/// validation.
		/// </summary>
		public GraphicsDeviceOptions(bool debug, Func<string[], int> selectDeviceCallback = null) => SelectDeviceCallback = selectDeviceCallback;
	}

	// Plain values: there is no Vulkan instance, device or queue.
	public class BackendInfoVulkan
	{
		public IntPtr Instance { get; }
		public IntPtr Device { get; }
		public IntPtr PhysicalDevice { get; }
		public IntPtr GraphicsQueue { get; }
		public uint GraphicsQueueFamilyIndex { get; }
	}

	public struct MappedResource
	{
		public MappableResource Resource;
		public IntPtr Data;
		public uint SizeInBytes;
		public uint RowPitch;
	}

	public unsafe struct MappedResourceView<T> where T : unmanaged
	{
		public readonly MappedResource MappedResource;
		public MappedResourceView(MappedResource rawResource) => MappedResource = rawResource;
		public ref T this[int index] => ref ((T*)MappedResource.Data)[index];
	}

	public class GraphicsDevice
	{
		private long allocated;
		private readonly BackendInfoVulkan vulkanInfo = new BackendInfoVulkan();

		public ResourceFactory ResourceFactory { get; }
		public Sampler LinearSampler { get; }
		public Sampler PointSampler { get; }
		public Framebuffer SwapchainFramebuffer { get; private set; }
		public long TotalAllocatedBytes => Interlocked.Read(ref allocated);

		internal GraphicsDevice(uint width, uint height)
		{
			ResourceFactory = new ResourceFactory(this);
			LinearSampler = ResourceFactory.CreateSampler(SamplerDescription.Linear);
			PointSampler = ResourceFactory.CreateSampler(SamplerDescription.Point);
			ResizeMainWindow(width, height);
		}

		internal void Track(MappableResource resource)
		{
			long size = resource.Bytes.LongLength;
			Interlocked.Add(ref allocated, size);
			resource.OnDispose = () => Interlocked.Add(ref allocated, -size);
		}

		/// <summary>
		/// Always true here; Veldrid returns false when the device is not on Vulkan.
		/// </summary>
		public bool GetVulkanInfo(out BackendInfoVulkan info)
		{
			info = vulkanInfo;
			return true;
		}

		public BackendInfoVulkan GetVulkanInfo() => vulkanInfo;

		// Recorded transfers run here, in order; the fence is signalled when they are done.
		public void SubmitCommands(CommandList commandList, Fence fence = null)
		{
			commandList.Execute();
			if(fence != null) fence.Signaled = true;
		}

		/// <summary>
		/// Returns at once, as SubmitCommands has already carried out all recorded work.
		/// </summary>
		public void WaitForIdle() { }

		// Nothing is presented: there is no window surface.
		public void SwapBuffers() { }

		public void ResizeMainWindow(uint width, uint height)
		{
			SwapchainFramebuffer?.Description.ColorTargets[0].Dispose();
			SwapchainFramebuffer?.Dispose();
			Texture target = ResourceFactory.CreateTexture(new TextureDescription(Math.Max(1, width), Math.Max(1, height), 1, 1, 1,
				PixelFormat.B8_G8_R8_A8_UNorm, TextureUsage.RenderTarget, TextureType.Texture2D));
			SwapchainFramebuffer = ResourceFactory.CreateFramebuffer(new FramebufferDescription(null, target));
		}

		public MappedResource Map(MappableResource resource, MapMode mode) => Map(resource, mode, 0);

		/// <summary>
		/// Neither the mode nor the usage is checked here, whereas Veldrid throws for a buffer
		/// without Staging or Dynamic usage or a texture without Staging.
		/// </summary>
		public MappedResource Map(MappableResource resource, MapMode mode, uint subresource)
		{
			if(resource is Texture t)
			{
				uint levels = Math.Max(1, t.MipLevels), mip = subresource % levels, layer = subresource / levels;
				return new MappedResource
				{
					Resource = resource, Data = t.Pointer(t.SubresourceOffset(mip, layer)),
					SizeInBytes = t.SubresourceSize(mip), RowPitch = t.RowPitch(mip),
				};
			}
			uint size = (uint)resource.Bytes.Length;
			return new MappedResource { Resource = resource, Data = resource.Pointer(0), SizeInBytes = size, RowPitch = size };
		}

		public MappedResourceView<T> Map<T>(MappableResource resource, MapMode mode) where T : unmanaged
			=> new MappedResourceView<T>(Map(resource, mode, 0));

		// The mapped pointer aims straight at the resource's bytes, so there is nothing to write back.
		public void Unmap(MappableResource resource) { }
		public void Unmap(MappableResource resource, uint subresource) { }

		public void UpdateTexture<T>(Texture texture, T[] source, uint x, uint y, uint z, uint width, uint height, uint depth, uint mipLevel, uint arrayLayer) where T : struct
			=> WriteTexture(texture, MemoryMarshal.AsBytes(source.AsSpan()), x, y, z, width, height, depth, mipLevel, arrayLayer);

		public void UpdateBuffer<T>(DeviceBuffer buffer, uint bufferOffset, ref T source) where T : struct
			=> UpdateBuffer(buffer, bufferOffset, ref source, (uint)Unsafe.SizeOf<T>());

		public void UpdateBuffer<T>(DeviceBuffer buffer, uint bufferOffset, ref T source, uint sizeInBytes) where T : struct
			=> WriteBuffer(buffer, bufferOffset, Bytes(ref source, sizeInBytes));

		public void UpdateBuffer<T>(DeviceBuffer buffer, uint bufferOffset, T[] source) where T : struct
			=> WriteBuffer(buffer, bufferOffset, MemoryMarshal.AsBytes(source.AsSpan()));

		public unsafe void UpdateBuffer(DeviceBuffer buffer, uint bufferOffset, IntPtr source, uint sizeInBytes)
			=> WriteBuffer(buffer, bufferOffset, new ReadOnlySpan<byte>((void*)source, (int)sizeInBytes));

		internal static ReadOnlySpan<byte> Bytes<T>(ref T source, uint sizeInBytes) where T : struct
		{
			var bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref source, 1));
			return bytes[..Math.Min(bytes.Length, (int)sizeInBytes)];
		}

		internal static void WriteBuffer(DeviceBuffer buffer, uint offset, ReadOnlySpan<byte> data)
			=> data.CopyTo(buffer.Bytes.AsSpan((int)offset));

		// The source holds the region's texels row by row, slice by slice; a shorter source fills
		// as many rows as it holds.
		internal static void WriteTexture(Texture t, ReadOnlySpan<byte> source, uint x, uint y, uint z, uint width, uint height, uint depth, uint mip, uint layer)
		{
			uint texel = FormatHelpers.GetSizeInBytes(t.Format);
			int row = (int)(width * texel), read = 0;
			uint baseOffset = t.SubresourceOffset(mip, layer);
			for(uint d = 0; d < depth; d++)
				for(uint r = 0; r < height && read + row <= source.Length; r++, read += row)
					source.Slice(read, row).CopyTo(t.Bytes.AsSpan((int)(baseOffset + (z + d) * t.DepthPitch(mip) + (y + r) * t.RowPitch(mip) + x * texel)));
		}

	}

	public class ResourceFactory
	{
		private readonly GraphicsDevice device;
		internal ResourceFactory(GraphicsDevice device) => this.device = device;

		public Texture CreateTexture(TextureDescription description)
		{
			var texture = new Texture(description);
			device.Track(texture);
			return texture;
		}

		public DeviceBuffer CreateBuffer(BufferDescription description)
		{
			var buffer = new DeviceBuffer(description);
			device.Track(buffer);
			return buffer;
		}

		public TextureView CreateTextureView(Texture target) => new TextureView(new TextureViewDescription(target));
		public TextureView CreateTextureView(TextureViewDescription description) => new TextureView(description);
		public Sampler CreateSampler(SamplerDescription description) => new Sampler(description);
		public ResourceLayout CreateResourceLayout(ResourceLayoutDescription description) => new ResourceLayout(description);
		public ResourceSet CreateResourceSet(ResourceSetDescription description) => new ResourceSet(description);
		public Shader CreateShader(ShaderDescription description) => new Shader(description);
		public Pipeline CreateComputePipeline(ComputePipelineDescription description) => new Pipeline();
		public Pipeline CreateGraphicsPipeline(GraphicsPipelineDescription description) => new Pipeline();
		public Framebuffer CreateFramebuffer(FramebufferDescription description) => new Framebuffer(description);
		public CommandList CreateCommandList() => new CommandList();
		public Fence CreateFence(bool signaled) => new Fence(signaled);
	}
}
