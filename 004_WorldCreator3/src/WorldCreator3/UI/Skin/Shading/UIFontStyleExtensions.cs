/*
 * Converts the UI font style enum to SkiaSharp's predefined SKFontStyle values. Any value outside
 * the four named cases returns null, so callers must handle a null style.
 */
using SkiaSharp;

namespace WorldCreator3.UI.Skin.Shading
{
    public static class UIFontStyleExtensions
    {
        public static SKFontStyle ToSkFontStyle(this UIFontStyle s)
        {
            switch (s)
            {
                case UIFontStyle.Normal:
                    return SKFontStyle.Normal;
                case UIFontStyle.Bold:
                    return SKFontStyle.Bold;
                case UIFontStyle.Italic:
                    return SKFontStyle.Italic;
                case UIFontStyle.BoldItalic:
                    return SKFontStyle.BoldItalic;
                default:
                    return null;
            }
        }
    }
}
