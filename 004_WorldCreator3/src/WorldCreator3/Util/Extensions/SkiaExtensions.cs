/*
 * Conversions among project, SkiaSharp, System.Numerics and Assimp types, plus margin and colour
 * arithmetic. Colours appear as RRGGBBAA hex, as a uint with Red in the low byte, or as 0..1
 * Vector4s.
 */
using SkiaSharp;
using System.Globalization;
using System.Numerics;
using WorldCreator3.Core.Types;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Util.Extensions
{
	public static class SkiaExtensions
	{
		public static SKRect ToSkiaRect(this RectF rect)
		{
			return new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
		}

		public static SKRect RemoveMargin(this SKRect rect, UI.Margin margin)
		{
			// Each side moves inward; Fix keeps Right ≥ Left and Bottom ≥ Top when the margins
			// exceed the size.
			var n = new SKRect(rect.Left + margin.Left, rect.Top + margin.Top, rect.Right - margin.Right, rect.Bottom - margin.Bottom);
			n.Fix();
			return n;
		}

		public static SKRect AddMargin(this SKRect rect, UI.Margin margin)
		{
			var n = new SKRect(rect.Left - margin.Left, rect.Top - margin.Top, rect.Right + margin.Width, rect.Bottom + margin.Height);
			n.Fix();
			return n;
		}

		public static SKPoint ToSkiaPoint(this Vector2 p)
		{
			return new SKPoint(p.X, p.Y);
		}

		public static SKColor ToSKColor(this string value)
		{
			// Reads RRGGBBAA hex with no prefix, so "FF" is opaque black; anything unparsable
			// gives default, all channels zero.
			if (uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint val))
				return new SKColor((byte)(val >> 24), (byte)(val >> 16), (byte)(val >> 8), (byte)val);
			else
				return default;
		}

		public static string ToHexString(this SKColor color)
		{
			// "X" drops leading zeros, so opaque black (0,0,0,255) becomes "FF", which ToSKColor
			// reads back to the same colour.
			return (((uint)color.Red << 24) | ((uint)color.Green << 16) | ((uint)color.Blue << 8) | (uint)color.Alpha).ToString("X", CultureInfo.InvariantCulture);
		}

		public static uint ToUint(this SKColor color)
		{
			// Red goes in the low byte and Alpha in the high byte, the reverse of the hex order.
			return color.Red | ((uint)color.Green << 8) | ((uint)color.Blue << 16) | ((uint)color.Alpha << 24);
		}

		public static void Fix(this ref SKRect rect)
		{
			if (rect.Right < rect.Left)
				rect.Right = rect.Left;
			if (rect.Bottom < rect.Top)
				rect.Bottom = rect.Top;
		}

		public static byte Interpolate(byte left, byte right, float value)
		{
			// For 0..1 values: left 100, right 200, 0.25 gives 100 + 100 * 0.25 = 125.
			return (byte)(left + (right - left) * value);
		}

		public static SKColor Interpolate(this SKColor left, SKColor right, float value)
		{
			return new SKColor(
				Interpolate(left.Red, right.Red, value),
				Interpolate(left.Green, right.Green, value),
				Interpolate(left.Blue, right.Blue, value),
				Interpolate(left.Alpha, right.Alpha, value));
		}

		public static SKColor Multiply(this SKColor c, float value)
		{
			// Alpha scales too, so 0.5f halves opacity as well as brightness; the casts truncate.
			return new SKColor(
				(byte)(c.Red * value),
				(byte)(c.Green * value),
				(byte)(c.Blue * value),
				(byte)(c.Alpha * value));
		}

		public static SKColor Invert(this SKColor c)
		{
			return new SKColor(
				(byte)(255 - c.Red),
				(byte)(255 - c.Green),
				(byte)(255 - c.Blue),
				c.Alpha);
		}

		/// <summary>
		/// Channels as 0..1 floats (R, G, B, A), the form the shaders read.
		/// </summary>
		public static Vector4 ToVector4(this SKColor c) => new Vector4(c.Red, c.Green, c.Blue, c.Alpha) / 255f;

		/// <summary>
		/// The inverse of ToVector4; channels are clamped to 0..1 and rounded.
		/// </summary>
		public static SKColor ToSkColor(this Vector4 v)
		{
			// Clamping before scaling keeps the byte casts in range; 0.5 becomes 127.5 and rounds
			// to 128.
			v = Vector4.Clamp(v, Vector4.Zero, Vector4.One) * 255f;
			return new SKColor((byte)MathF.Round(v.X), (byte)MathF.Round(v.Y), (byte)MathF.Round(v.Z), (byte)MathF.Round(v.W));
		}

		public static Assimp.Color4D ToColor4D(this SKColor c)
		{
			var v = c.ToVector4();
			return new Assimp.Color4D(v.X, v.Y, v.Z, v.W);
		}
	}
}
