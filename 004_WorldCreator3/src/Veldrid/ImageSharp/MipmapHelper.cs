using System;
using System.Collections.Generic;
using System.Numerics;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Veldrid.ImageSharp
{
    internal static class MipmapHelper
    {
        /// <summary>
        /// Level 0 is the image itself. Each further level halves both sides with integer division,
        /// never below 1, until 1x1, so 1000x600 gives 10 levels ending in 1x1. A texel is the mean
        /// of the 2x2 texels below it in the level before (an odd last column or row is dropped),
        /// taken through the scaled vector form, which every pixel type here converts both ways.
        /// </summary>
        public static Image<T>[] GenerateMipmaps<T>(Image<T> baseImage) where T : unmanaged, IPixel<T>
        {
            var levels = new List<Image<T>> { baseImage };
            Image<T> current = baseImage;
            while (current.Width > 1 || current.Height > 1)
            {
                var next = new Image<T>(Math.Max(1, current.Width / 2), Math.Max(1, current.Height / 2));
                for (int y = 0; y < next.Height; y++)
                {
                    Span<T> row0 = current.Frames.RootFrame.PixelBuffer.DangerousGetRowSpan(2 * y);
                    Span<T> row1 = current.Frames.RootFrame.PixelBuffer.DangerousGetRowSpan(Math.Min(2 * y + 1, current.Height - 1));
                    Span<T> target = next.Frames.RootFrame.PixelBuffer.DangerousGetRowSpan(y);
                    for (int x = 0; x < next.Width; x++)
                    {
                        int x0 = 2 * x, x1 = Math.Min(x0 + 1, current.Width - 1);
                        Vector4 sum = row0[x0].ToScaledVector4() + row0[x1].ToScaledVector4() + row1[x0].ToScaledVector4() + row1[x1].ToScaledVector4();
                        target[x].FromScaledVector4(sum * 0.25f);
                    }
                }
                levels.Add(next);
                current = next;
            }
            return levels.ToArray();
        }
    }
}
