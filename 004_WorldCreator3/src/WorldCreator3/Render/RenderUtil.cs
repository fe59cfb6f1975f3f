/*
 * Computes a texture's full mip chain length from its largest dimension.
 */
using System;
using Dispatch;

namespace WorldCreator3.Render
{
    public static class RenderUtil
    {
        public static uint GetMipCount(uint width, uint height, uint depth = 1)
        {
            // log10 ratio is log2, so 256x128 gives 8, plus one: 9 levels.
            return 1 + FloatExtensions.FloorUInt(MathF.Log10(MathF.Max(MathF.Max(width, height), depth)) / MathF.Log10(2f));
        }
    }
}
