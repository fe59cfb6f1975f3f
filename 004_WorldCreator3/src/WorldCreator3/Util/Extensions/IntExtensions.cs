/*
 * Integer and unsigned helpers for min, max, absolute value, single-bit set and clear,
 * power-of-two rounding, clamping and wrapping into a range, all as stateless extension methods.
 */
using System;
using Dispatch;

namespace WorldCreator3.Util.Extensions;

public static class IntExtensions
{
	public static int Max(this int value, int other)
	{
		return (value > other) ? value : other;
	}

	public static int Min(this int value, int other)
	{
		return (value < other) ? value : other;
	}

	public static int Abs(this int value)
	{
		return Math.Abs(value);
	}

	public static uint UnsetBit(this uint value, int bit)
	{
		// C# uses only the low five bits of a 32-bit shift count, so bit 32 acts on bit 0.
		return value & ~(1u << bit);
	}

	public static uint SetBit(this uint value, int bit)
	{
		return value | (uint)(1 << bit);
	}

	public static int SetBit(this int value, int bit)
	{
		return value | (1 << bit);
	}

	public static int UnsetBit(this int value, int bit)
	{
		return value & ~(1 << bit);
	}

	public static int NextPow2(this int value)
	{
		// Rounds up through float log2 and CeilInt: 5 gives log2 of about 2.32, ceiling 3, result
		// 8. An exact power such as 8 returns itself.
		return (int)MathF.Pow(2f, MathF.Log2(value).CeilInt());
	}

	public static uint NextPow2(this uint value)
	{
		return (uint)MathF.Pow(2f, MathF.Log2(value).CeilInt());
	}

	public static uint Min(this uint value, uint other)
	{
		return (value < other) ? value : other;
	}

	public static uint Max(this uint value, uint other)
	{
		return (value > other) ? value : other;
	}

	public static int Clamp(this int value, int min, int max)
	{
		if (value >= min)
		{
			if (value <= max)
			{
				return value;
			}

			return max;
		}

		return min;
	}

	public static uint Clamp(this uint value, uint min, uint max)
	{
		if (value >= min)
		{
			if (value <= max)
			{
				return value;
			}

			return max;
		}

		return min;
	}

	public static long Clamp(this long value, long min, long max)
	{
		if (value >= min)
		{
			if (value <= max)
			{
				return value;
			}

			return max;
		}

		return min;
	}

	public static int Wrap(this int value, int min, int max)
	{
		int num = max - min;
		if (num == 0)
		{
			return min;
		}

		// Same scheme as WrapFloat: with min=0 and max=10, 13 gives 3, -3 gives 7, and -10 gives
		// 10.
		return (value >= min) ? (min + (value - min) % num) : (max - (min - value) % num);
	}
}
