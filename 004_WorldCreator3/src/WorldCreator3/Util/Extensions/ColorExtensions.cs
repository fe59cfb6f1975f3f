/*
 * Parses a hex string into an SKColor, returning false and SKColor.Empty when the trimmed text is
 * not valid hex.
 */
using System;
using System.Globalization;

namespace WorldCreator3.Util.Extensions
{
    public static class ColorExtensions
    {
        public static bool ToColor(this string v, out SkiaSharp.SKColor result)
        {
            if (uint.TryParse(v.Trim(), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgb))
            {
                // More than six digits means the top byte is alpha, e.g. 80FF0000 gives alpha 128
                // and red 255; shorter input keeps SkiaSharp's default opaque alpha.
                if (v.Trim().Length > 6)
                    result = new SkiaSharp.SKColor((byte)((rgb >> 16) & 0xff), (byte)((rgb >> 8) & 0xff), (byte)(rgb & 0xff), (byte)((rgb >> 24) & 0xff));
                else
                    result = new SkiaSharp.SKColor((byte)((rgb >> 16) & 0xff), (byte)((rgb >> 8) & 0xff), (byte)(rgb & 0xff));
                return true;
            }
            result = SkiaSharp.SKColor.Empty;
            return false;
        }
    }
}
