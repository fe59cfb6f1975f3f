/*
 * Extension helpers for floats: clamping, overshoot from a range, interpolation, rounding to float
 * or integer, angle conversion and wrapping into a range. Each is a stateless expression over
 * comparisons or MathF, and most are marked for aggressive inlining.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dispatch;

internal static class FloatExtensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Saturate(this float a)
	{
		// Values below 0 become 0 and values above 1 become 1. NaN fails both comparisons and is
		// returned unchanged.
		return (a < 0f) ? 0f : ((a > 1f) ? 1f : a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Max(this float value, float other)
	{
		return (value > other) ? value : other;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Min(this float value, float other)
	{
		return (value < other) ? value : other;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Clamp(this float a, float b, float c)
	{
		// The negated comparisons let a NaN input fall through to return a itself. If b exceeds c,
		// the result is b for a below b and c otherwise.
		if (!(a < b))
		{
			if (!(a > c))
			{
				return a;
			}

			return c;
		}

		return b;
	}

	/// <summary>
	/// a kept within b..c, as Clamp (the float slider's bounds).
	/// </summary>
	public static float ClampToBounds(float a, float b, float c) => a.Clamp(b, c);

	public static float SignOf(this float a)
	{
		return MathF.Sign(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float DistanceOutsideRange(this float a, float b, float c)
	{
		// Signed overshoot: with b=5 and c=10, a=3 gives -2, a=12 gives 2, and any value inside
		// the range (or NaN) gives 0.
		if (!(a < b))
		{
			if (!(a > c))
			{
				return 0f;
			}

			return a - c;
		}

		return a - b;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float InterpolateFrom(this float a, float b, float c)
	{
		// c is not clamped: 0 gives a, 1 gives b, and values outside 0..1 extrapolate.
		return a + (b - a) * c;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float FloorFloat(this float a)
	{
		return MathF.Floor(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float AbsFloat(this float a)
	{
		return MathF.Abs(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float CeilFloat(this float a)
	{
		return MathF.Ceiling(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float RoundFloat(this float a)
	{
		return MathF.Round(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int FloorInt(this float a)
	{
		return (int)MathF.Floor(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int CeilInt(this float a)
	{
		return (int)MathF.Ceiling(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint FloorUInt(this float a)
	{
		return (uint)MathF.Floor(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint CeilUInt(this float a)
	{
		return (uint)MathF.Ceiling(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int RoundInt(this float a)
	{
		return (int)MathF.Round(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float DegreesToRadians(this float a)
	{
		return a / 180f * MathF.PI;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float RadiansToDegrees(this float a)
	{
		return a / MathF.PI * 180f;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float WrapFloat(this float a, float b, float c)
	{
		float num = c - b;
		// A zero-width range leaves nothing to wrap into, and returning b avoids a float remainder
		// by zero, which yields NaN.
		if (num == 0f)
		{
			return b;
		}

		// C# remainder keeps the dividend's sign, so below b the offset is taken downward from c.
		// With b=0 and c=360, a=370 gives 10, a=-10 gives 350, and a=-360 gives 360.
		return (!(a < b)) ? (b + (a - b) % (c - b)) : (c - (b - a) % (c - b));
	}
}
