/*
 * Gives the unmanaged byte size of a type, e.g. 4 for an int-backed enum, or 16 for SKColor, which
 * is measured as a Vector4.
 */
using System;
using System.Collections.Concurrent;
using System.Numerics;
using System.Runtime.InteropServices;
using SkiaSharp;
using WorldCreator3.UI;
using Veldrid;
using WorldCreator3.Settings;

namespace WorldCreator3.Util.Helpers
{
	public static class Types
	{
		public static int GetSize(this Type t)
		{
            if (t.IsEnum)
                t = t.GetEnumUnderlyingType();
            else if (t == typeof(SKColor)) // Because its just 4 * 8 = 32 -> float = 4 bytes -> 
                t = typeof(Vector4);
            return Marshal.SizeOf(t);
        }
    }
}
