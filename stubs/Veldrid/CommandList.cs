// Stand-in for the Veldrid library (not served by any registry): a command list. Transfers
// (buffer updates, copies, clears) are recorded and carried out on the CPU when the list is
// submitted. Pipelines, resource sets, dispatches, draws and barriers record nothing: no shader runs.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Vulkan;

namespace Veldrid
{
	public class CommandList : DeviceResource
	{
		private readonly List<Action> recorded = new List<Action>();

		public bool CommandBufferBegun { get; private set; }

		internal CommandList() { }

		public void Begin()
		{
			recorded.Clear();
			CommandBufferBegun = true;
		}

		public void End() => CommandBufferBegun = false;

		internal void Execute()
		{
			foreach(Action a in recorded) a();
			recorded.Clear();
		}

		public void SetPipeline(Pipeline pipeline) { }
		public void SetComputeResourceSet(uint slot, ResourceSet resourceSet) { }
		public void SetGraphicsResourceSet(uint slot, ResourceSet resourceSet) { }
		public void SetFramebuffer(Framebuffer framebuffer) { }
		public void SetFullViewport(uint index) { }
		public void SetFullScissorRect(uint index) { }
		public void Dispatch(uint groupCountX, uint groupCountY, uint groupCountZ) { }
		public void Draw(uint vertexCount) { }
		public void Draw(uint vertexCount, uint instanceCount, uint vertexStart, uint instanceStart) { }
		public void Barrier(VkAccessFlags srcAccess, VkAccessFlags dstAccess, VkPipelineStageFlags srcStage, VkPipelineStageFlags dstStage) { }

		// Levels below the top are not filled: producing them would mean filtering texels.
		public void GenerateMipmaps(Texture texture) { }

		// The data is taken when recorded, as it was at that moment.
		public void UpdateBuffer<T>(DeviceBuffer buffer, uint bufferOffset, ref T source) where T : struct
			=> UpdateBuffer(buffer, bufferOffset, ref source, (uint)Unsafe.SizeOf<T>());

		public void UpdateBuffer<T>(DeviceBuffer buffer, uint bufferOffset, ref T source, uint sizeInBytes) where T : struct
			=> RecordWrite(buffer, bufferOffset, GraphicsDevice.Bytes(ref source, sizeInBytes).ToArray());

		public void UpdateBuffer<T>(DeviceBuffer buffer, uint bufferOffset, T[] source) where T : struct
			=> RecordWrite(buffer, bufferOffset, MemoryMarshal.AsBytes(source.AsSpan()).ToArray());

		public unsafe void UpdateBuffer(DeviceBuffer buffer, uint bufferOffset, IntPtr source, uint sizeInBytes)
			=> RecordWrite(buffer, bufferOffset, new ReadOnlySpan<byte>((void*)source, (int)sizeInBytes).ToArray());

		private void RecordWrite(DeviceBuffer buffer, uint offset, byte[] data)
			=> recorded.Add(() => GraphicsDevice.WriteBuffer(buffer, offset, data));

		public void CopyBuffer(DeviceBuffer source, uint sourceOffset, DeviceBuffer destination, uint destinationOffset, uint sizeInBytes)
			=> recorded.Add(() => Array.Copy(source.Bytes, sourceOffset, destination.Bytes, destinationOffset, sizeInBytes));

		public void CopyTexture(Texture source, Texture destination)
		{
			for(uint layer = 0; layer < source.ArrayLayers; layer++)
				for(uint mip = 0; mip < source.MipLevels; mip++)
					CopyTexture(source, destination, mip, layer);
		}

		public void CopyTexture(Texture source, Texture destination, uint mipLevel, uint arrayLayer)
			=> CopyTexture(source, 0, 0, 0, mipLevel, arrayLayer, destination, 0, 0, 0, mipLevel, arrayLayer,
				Texture.MipSize(source.Width, mipLevel), Texture.MipSize(source.Height, mipLevel), Texture.MipSize(source.Depth, mipLevel), 1);

		public void CopyTexture(Texture source, uint srcX, uint srcY, uint srcZ, uint srcMipLevel, uint srcBaseArrayLayer,
			Texture destination, uint dstX, uint dstY, uint dstZ, uint dstMipLevel, uint dstBaseArrayLayer,
			uint width, uint height, uint depth, uint layerCount)
		{
			recorded.Add(() =>
			{
				uint texel = FormatHelpers.GetSizeInBytes(source.Format);
				for(uint l = 0; l < layerCount; l++)
				{
					uint src = source.SubresourceOffset(srcMipLevel, srcBaseArrayLayer + l);
					uint dst = destination.SubresourceOffset(dstMipLevel, dstBaseArrayLayer + l);
					for(uint z = 0; z < depth; z++)
						for(uint y = 0; y < height; y++)
							Array.Copy(source.Bytes, src + (srcZ + z) * source.DepthPitch(srcMipLevel) + (srcY + y) * source.RowPitch(srcMipLevel) + srcX * texel,
								destination.Bytes, dst + (dstZ + z) * destination.DepthPitch(dstMipLevel) + (dstY + y) * destination.RowPitch(dstMipLevel) + dstX * texel,
								width * texel);
				}
			});
		}

		// A scaled copy of the top levels that converts between formats, as a blit does. Each
		// destination texel takes the source texel it falls on (no filtering).
		public void CopyResampleTexture(Texture source, Texture destination, uint sourceArrayLayer = 0, uint destinationArrayLayer = 0, uint layerCount = 1)
		{
			recorded.Add(() =>
			{
				uint texel = FormatHelpers.GetSizeInBytes(source.Format), dstTexel = FormatHelpers.GetSizeInBytes(destination.Format);
				for(uint l = 0; l < layerCount; l++)
				{
					uint src = source.SubresourceOffset(0, sourceArrayLayer + l), dst = destination.SubresourceOffset(0, destinationArrayLayer + l);
					for(uint y = 0; y < destination.Height; y++)
						for(uint x = 0; x < destination.Width; x++)
						{
							uint s = src + (y * source.Height / destination.Height) * source.RowPitch(0) + (x * source.Width / destination.Width) * texel;
							uint d = dst + y * destination.RowPitch(0) + x * dstTexel;
							if(source.Format == destination.Format) Array.Copy(source.Bytes, s, destination.Bytes, d, texel);
							else FormatHelpers.Encode(destination.Format, FormatHelpers.Decode(source.Format, source.Bytes.AsSpan((int)s))).CopyTo(destination.Bytes, d);
						}
				}
			});
		}

		public void ClearTexture(Texture texture, RgbaFloat color)
		{
			byte[] texel = FormatHelpers.Encode(texture.Format, color);
			recorded.Add(() =>
			{
				for(int i = 0; i + texel.Length <= texture.Bytes.Length; i += texel.Length)
					texel.CopyTo(texture.Bytes, i);
			});
		}
	}
}
