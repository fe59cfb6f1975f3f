// Stand-in for the Veldrid library (not served by any registry): the enums and small value types
// that the project uses, with the texel sizes of the pixel formats it creates.
using System.Buffers.Binary;

namespace Veldrid
{
	public enum PixelFormat : byte
	{
		R8_G8_B8_A8_UNorm,
		B8_G8_R8_A8_UNorm,
		R8_UNorm,
		R16_UNorm,
		R32_G32_B32_A32_Float,
		R32_Float,
		R8_G8_B8_A8_UNorm_SRgb,
		R8_SNorm,
		R8_UInt,
		R8_SInt,
		R16_SNorm,
		R16_UInt,
		R16_SInt,
		R16_Float,
		R32_UInt,
		R32_SInt,
		R8_G8_UNorm,
		R8_G8_SNorm,
		R8_G8_UInt,
		R8_G8_SInt,
		R16_G16_UNorm,
		R16_G16_SNorm,
		R16_G16_UInt,
		R16_G16_SInt,
		R16_G16_Float,
		R32_G32_UInt,
		R32_G32_SInt,
		R32_G32_Float,
		R8_G8_B8_A8_SNorm,
		R8_G8_B8_A8_UInt,
		R8_G8_B8_A8_SInt,
		R16_G16_B16_A16_UNorm,
		R16_G16_B16_A16_SNorm,
		R16_G16_B16_A16_UInt,
		R16_G16_B16_A16_SInt,
		R16_G16_B16_A16_Float,
		R32_G32_B32_A32_UInt,
		R32_G32_B32_A32_SInt,
		// Other spellings that the callers use for the same formats.
		R32Float = R32_Float,
		R32G32Float = R32_G32_Float,
		R16Float = R16_Float,
	}

	public static class FormatHelpers
	{
		public static uint GetSizeInBytes(PixelFormat format) => format switch
		{
			PixelFormat.R8_UNorm or PixelFormat.R8_SNorm or PixelFormat.R8_UInt or PixelFormat.R8_SInt => 1,
			PixelFormat.R16_UNorm or PixelFormat.R16_SNorm or PixelFormat.R16_UInt or PixelFormat.R16_SInt or PixelFormat.R16_Float
				or PixelFormat.R8_G8_UNorm or PixelFormat.R8_G8_SNorm or PixelFormat.R8_G8_UInt or PixelFormat.R8_G8_SInt => 2,
			PixelFormat.R16_G16_B16_A16_UNorm or PixelFormat.R16_G16_B16_A16_SNorm or PixelFormat.R16_G16_B16_A16_UInt or PixelFormat.R16_G16_B16_A16_SInt
				or PixelFormat.R16_G16_B16_A16_Float or PixelFormat.R32_G32_UInt or PixelFormat.R32_G32_SInt or PixelFormat.R32_G32_Float => 8,
			PixelFormat.R32_G32_B32_A32_Float or PixelFormat.R32_G32_B32_A32_UInt or PixelFormat.R32_G32_B32_A32_SInt => 16,
			_ => 4,
		};

		private static int Components(PixelFormat f) => f switch
		{
			PixelFormat.R8_UNorm or PixelFormat.R8_SNorm or PixelFormat.R8_UInt or PixelFormat.R8_SInt or PixelFormat.R16_UNorm or PixelFormat.R16_SNorm
				or PixelFormat.R16_UInt or PixelFormat.R16_SInt or PixelFormat.R16_Float or PixelFormat.R32_Float or PixelFormat.R32_UInt or PixelFormat.R32_SInt => 1,
			PixelFormat.R8_G8_UNorm or PixelFormat.R8_G8_SNorm or PixelFormat.R8_G8_UInt or PixelFormat.R8_G8_SInt or PixelFormat.R16_G16_UNorm or PixelFormat.R16_G16_SNorm
				or PixelFormat.R16_G16_UInt or PixelFormat.R16_G16_SInt or PixelFormat.R16_G16_Float or PixelFormat.R32_G32_UInt or PixelFormat.R32_G32_SInt or PixelFormat.R32_G32_Float => 2,
			_ => 4,
		};

		// One texel of the given colour in the format's layout (sRGB formats take the values as they are).
		internal static byte[] Encode(PixelFormat f, RgbaFloat c)
		{
			float[] v = f == PixelFormat.B8_G8_R8_A8_UNorm ? new[] { c.B, c.G, c.R, c.A } : new[] { c.R, c.G, c.B, c.A };
			int count = Components(f), b = (int)GetSizeInBytes(f) / count;
			string name = f.ToString();
			byte[] texel = new byte[b * count];
			Span<byte> word = stackalloc byte[8];
			for(int i = 0; i < count; i++)
			{
				if(name.EndsWith("Float"))
				{
					if(b == 2) BinaryPrimitives.WriteHalfLittleEndian(word, (Half)v[i]);
					else BinaryPrimitives.WriteSingleLittleEndian(word, v[i]);
				}
				else if(name.EndsWith("SNorm")) BinaryPrimitives.WriteInt64LittleEndian(word, (long)Math.Round(Math.Clamp(v[i], -1, 1) * ((1L << (8 * b - 1)) - 1)));
				else if(name.EndsWith("SInt")) BinaryPrimitives.WriteInt64LittleEndian(word, (long)v[i]);
				else if(name.EndsWith("UInt")) BinaryPrimitives.WriteUInt64LittleEndian(word, (ulong)v[i]);
				else BinaryPrimitives.WriteUInt64LittleEndian(word, (ulong)Math.Round(Math.Clamp(v[i], 0, 1) * ((1UL << (8 * b)) - 1)));
				word[..b].CopyTo(texel.AsSpan(i * b));
			}
			return texel;
		}

		// The colour of the texel at the start of the bytes (missing components read 0, alpha 1).
		internal static RgbaFloat Decode(PixelFormat f, ReadOnlySpan<byte> texel)
		{
			float[] v = { 0, 0, 0, 1 };
			int count = Components(f), b = (int)GetSizeInBytes(f) / count;
			string name = f.ToString();
			Span<byte> word = stackalloc byte[8];
			for(int i = 0; i < count; i++)
			{
				word.Clear();
				texel.Slice(i * b, b).CopyTo(word);
				long signed = BinaryPrimitives.ReadInt64LittleEndian(word) << (64 - 8 * b) >> (64 - 8 * b);
				ulong unsigned = BinaryPrimitives.ReadUInt64LittleEndian(word);
				v[i] = name.EndsWith("Float") ? (b == 2 ? (float)BinaryPrimitives.ReadHalfLittleEndian(word) : BinaryPrimitives.ReadSingleLittleEndian(word))
					: name.EndsWith("SNorm") ? Math.Max(-1, signed / (float)((1L << (8 * b - 1)) - 1))
					: name.EndsWith("SInt") ? signed
					: name.EndsWith("UInt") ? unsigned
					: unsigned / (float)((1UL << (8 * b)) - 1);
			}
			return f == PixelFormat.B8_G8_R8_A8_UNorm ? new RgbaFloat(v[2], v[1], v[0], v[3]) : new RgbaFloat(v[0], v[1], v[2], v[3]);
		}
	}

	[Flags]
	public enum TextureUsage : byte
	{
		Sampled = 1 << 0,
		Storage = 1 << 1,
		RenderTarget = 1 << 2,
		Staging = 1 << 5,
		GenerateMipmaps = 1 << 6,
	}

	public enum TextureType : byte { Texture2D = 1, Texture3D = 2 }

	public enum TextureSampleCount : byte { Count1 }

	[Flags]
	public enum BufferUsage : byte
	{
		UniformBuffer = 1 << 2,
		StructuredBufferReadOnly = 1 << 3,
		StructuredBufferReadWrite = 1 << 4,
		Dynamic = 1 << 6,
		Staging = 1 << 7,
	}

	public enum ResourceKind : byte
	{
		UniformBuffer,
		StructuredBufferReadOnly,
		StructuredBufferReadWrite,
		TextureReadOnly,
		TextureReadWrite,
		Sampler,
	}

	[Flags]
	public enum ShaderStages : byte
	{
		Vertex = 1 << 0,
		Fragment = 1 << 4,
		Compute = 1 << 5,
	}

	[Flags]
	public enum ResourceLayoutElementOptions { None = 0, DynamicBinding = 1 << 0 }

	/// <summary>
	/// Repeat is an extra name for Wrap here; Veldrid's SamplerAddressMode has no Repeat member.
	/// </summary>
	public enum SamplerAddressMode : byte { Wrap, Clamp = 2, Repeat = Wrap }

	public enum SamplerFilter : byte
	{
		MinPoint_MagPoint_MipPoint,
		MinLinear_MagLinear_MipLinear = 8,
		/// <summary>
		/// Another spelling of the same filter; Veldrid has only the underscored name.
		/// </summary>
		MinLinearMagLinearMipLinear = MinLinear_MagLinear_MipLinear,
	}

	public enum SamplerBorderColor : byte { TransparentBlack, OpaqueBlack }

	public enum MapMode : byte { Read, Write }

	public enum PrimitiveTopology : byte { TriangleList, TriangleStrip }

	public enum FaceCullMode : byte { Back, None = 2 }

	public enum PolygonFillMode : byte { Solid }

	public enum FrontFace : byte { Clockwise, CounterClockwise }

	public enum ComparisonKind : byte { LessEqual = 3, Always = 7 }

	public enum GraphicsBackend : byte { Vulkan = 1 }

	// Dense from 0: InputManager sizes its key arrays by the number of names.
	public enum Key
	{
		/// <summary>
		/// These numbers differ from Veldrid's Key, which starts with Unknown at 0, so keys cast to
		/// or from int do not match it.
		/// </summary>
		ShiftLeft, ControlLeft, AltLeft, Escape, KeypadEnter,
		F1, F2, F3, F5, F6, F11, F12,
		A, D, E, F, Q, R, S, T, W,
	}

	public enum MouseButton { Left, Middle, Right }

	public struct RgbaFloat
	{
		public float R, G, B, A;
		public RgbaFloat(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
		public static readonly RgbaFloat White = new RgbaFloat(1, 1, 1, 1);
	}

	public struct Point
	{
		public int X, Y;
		public Point(int x, int y) { X = x; Y = y; }
	}

	public struct Rectangle
	{
		public int X, Y, Width, Height;
		public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
		public Point Position => new Point(X, Y);
	}
}
