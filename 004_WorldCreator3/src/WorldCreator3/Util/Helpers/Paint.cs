/*
 * Fluent helpers that set up an SKPaint in place and return the same instance for chaining, plus a
 * factory that builds a new paint from optional parameters. The in-place helpers switch the style
 * between fill and stroke and always turn antialiasing on, so a paint reused for both keeps
 * whichever style was set last.
 */
using SkiaSharp;

namespace WorldCreator3.Util.Helpers
{
    public static class Paint
    {
        public static SKPaint Color(this SKPaint p, byte red, byte green, byte blue, byte alpha = 255)
        {
            p.Color = new SKColor(red, green, blue, alpha);
            p.Style = SKPaintStyle.Fill;
            p.IsAntialias = true;
            return p;
        } 
        public static SKPaint Color(this SKPaint p, SKColor color)
        {
            p.Color = color;
            p.Style = SKPaintStyle.Fill;
            p.IsAntialias = true;
            return p;
        }
        /// <summary>
        /// Only the stroke helpers set the width; the fill helpers leave an earlier width
        /// untouched.
        /// </summary>
        public static SKPaint StrokeColor(this SKPaint p, float width, byte red, byte green, byte blue, byte alpha = 255)
        {
            p.Color = new SKColor(red, green, blue, alpha);
            p.Style = SKPaintStyle.Stroke;
            p.StrokeWidth = width;
            p.IsAntialias = true;
            return p;
        }
        public static SKPaint StrokeColor(this SKPaint p, float width, SKColor color)
        {
            p.Color = color;
            p.Style = SKPaintStyle.Stroke;
            p.StrokeWidth = width;
            p.IsAntialias = true;
            return p;
        }
        public static SKPaint Create(
              SKColor color = default
            , SKPaintStyle style = SKPaintStyle.Fill
            , float strokeWidth = 2f
            , bool antialias = true
            , float textSize = 12
            , string fontFamily = null
            , SKFontStyleWeight fontWeight = SKFontStyleWeight.Normal
            , SKFontStyleWidth fontWidth = SKFontStyleWidth.Normal
            , SKFontStyleSlant fontSlant = SKFontStyleSlant.Upright
            , SKShader shader = null
            , SKMaskFilter maskFilter = null
            )
        {
            // An unset color stays the default SKColor, strokeWidth only matters for a stroke
            // style, and a null family falls back to the default typeface's family with the
            // requested weight, width and slant; the caller owns the returned paint and must
            // dispose it.
            return new SKPaint
            {
                Color = color,
                IsAntialias = antialias,
                Style = style,
                TextSize = textSize, 
                Typeface = SKTypeface.FromFamilyName(fontFamily ?? SKTypeface.Default.FamilyName, fontWeight, fontWidth, fontSlant),
                Shader = shader,
                MaskFilter = maskFilter,
                StrokeWidth = strokeWidth,
            };
        }
    }
}
