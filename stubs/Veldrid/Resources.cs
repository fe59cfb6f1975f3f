// Stand-in for the Veldrid library (not served by any registry): device resources as CPU objects.
// They keep their descriptions; textures and buffers hold their bytes in memory. There is no GPU.
using System.Runtime.InteropServices;
using Vulkan;

namespace Veldrid
{
	public interface BindableResource { }

	public abstract class DeviceResource : IDisposable
	{
		public string Name { get; set; }
		public bool IsDisposed { get; private set; }
		internal Action OnDispose;

		public virtual void Dispose()
		{
			if(IsDisposed) return;
			IsDisposed = true;
			OnDispose?.Invoke();
		}
	}

	public abstract class MappableResource : DeviceResource
	{
		// Pinned, so a mapped pointer stays valid until Unmap.
		internal byte[] Bytes;

		internal MappableResource(ulong size) => Bytes = GC.AllocateArray<byte>(checked((int)size), pinned: true);

		internal unsafe IntPtr Pointer(uint offset) => (IntPtr)((byte*)Marshal.UnsafeAddrOfPinnedArrayElement(Bytes, 0) + offset);
	}

	public class DeviceBuffer : MappableResource, BindableResource
	{
		internal readonly BufferDescription Description;
		internal DeviceBuffer(in BufferDescription description) : base(description.SizeInBytes) => Description = description;
	}

	// The memory block that SkiaRenderer reads by reflection (fields DeviceMemory, Size, Offset).
	public class VkMemoryBlock
	{
		public VkDeviceMemory DeviceMemory;
		public ulong Size;
		public ulong Offset;
	}

	// Subresources lie one after another, array layer by array layer, each layer holding its mip
	// levels from 0 up; a level holds Depth slices of Height rows of Width texels, tightly packed.
	public class Texture : MappableResource, BindableResource
	{
		public PixelFormat Format { get; }
		public uint Width { get; }
		public uint Height { get; }
		public uint Depth { get; }
		public uint MipLevels { get; }
		public uint ArrayLayers { get; }
		public TextureUsage Usage { get; }
		public TextureType Type { get; }
		public TextureSampleCount SampleCount { get; }

		// Read by SkiaRenderer through reflection. No Vulkan image exists behind them.
		public VkImage DeviceImage { get; }
		public VkMemoryBlock Memory { get; }

		internal Texture(in TextureDescription d) : base(TotalSize(d))
		{
			Width = d.Width;
			Height = d.Height;
			Depth = d.Depth;
			MipLevels = d.MipLevels;
			ArrayLayers = d.ArrayLayers;
			Format = d.Format;
			Usage = d.Usage;
			Type = d.Type;
			SampleCount = d.SampleCount;
			Memory = new VkMemoryBlock { Size = (ulong)Bytes.Length };
		}

		internal static uint MipSize(uint size, uint mip) => Math.Max(1, size >> (int)mip);

		internal uint RowPitch(uint mip) => MipSize(Width, mip) * FormatHelpers.GetSizeInBytes(Format);
		internal uint DepthPitch(uint mip) => RowPitch(mip) * MipSize(Height, mip);
		internal uint SubresourceSize(uint mip) => DepthPitch(mip) * MipSize(Depth, mip);

		internal uint SubresourceOffset(uint mip, uint layer)
		{
			uint layerSize = 0, offset = 0;
			for(uint m = 0; m < MipLevels; m++)
			{
				if(m == mip) offset = layerSize;
				layerSize += SubresourceSize(m);
			}
			return layer * layerSize + offset;
		}

		private static ulong TotalSize(in TextureDescription d)
		{
			ulong size = 0;
			for(uint m = 0; m < Math.Max(1, d.MipLevels); m++)
				size += (ulong)MipSize(d.Width, m) * MipSize(d.Height, m) * MipSize(d.Depth, m) * FormatHelpers.GetSizeInBytes(d.Format);
			return size * Math.Max(1, d.ArrayLayers);
		}
	}

	public class TextureView : DeviceResource, BindableResource
	{
		internal readonly TextureViewDescription Description;
		public Texture Target => Description.Target;
		internal TextureView(in TextureViewDescription description) => Description = description;
	}

	public class Sampler : DeviceResource, BindableResource
	{
		internal readonly SamplerDescription Description;
		internal Sampler(in SamplerDescription description) => Description = description;
	}

	public class ResourceLayout : DeviceResource
	{
		internal readonly ResourceLayoutDescription Description;
		internal ResourceLayout(in ResourceLayoutDescription description) => Description = description;
	}

	public class ResourceSet : DeviceResource
	{
		internal readonly ResourceSetDescription Description;
		internal ResourceSet(in ResourceSetDescription description) => Description = description;
	}

	// Keeps the bytes it was given; nothing is compiled.
	public class Shader : DeviceResource
	{
		internal readonly ShaderDescription Description;
		internal Shader(in ShaderDescription description) => Description = description;
	}

	// Compute and graphics pipelines alike: nothing runs on them.
	public class Pipeline : DeviceResource
	{
		internal Pipeline() { }
	}

	public class Framebuffer : DeviceResource
	{
		internal readonly FramebufferDescription Description;
		public OutputDescription OutputDescription { get; }
		public uint Width { get; }
		public uint Height { get; }

		internal Framebuffer(in FramebufferDescription d)
		{
			Description = d;
			Texture[] colors = d.ColorTargets ?? Array.Empty<Texture>();
			Texture first = colors.Length > 0 ? colors[0] : d.DepthTarget;
			Width = first?.Width ?? 0;
			Height = first?.Height ?? 0;
			OutputDescription = new OutputDescription(
				d.DepthTarget == null ? null : new OutputAttachmentDescription(d.DepthTarget.Format),
				colors.Select(t => new OutputAttachmentDescription(t.Format)).ToArray());
		}
	}

	// Work is carried out when it is submitted, so fences are signalled at once.
	public class Fence : DeviceResource
	{
		public bool Signaled { get; internal set; }
		internal Fence(bool signaled) => Signaled = signaled;
		public void Reset() => Signaled = false;
	}
}
