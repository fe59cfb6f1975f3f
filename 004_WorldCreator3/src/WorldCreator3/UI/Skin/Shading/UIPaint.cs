/*
 * Provides text shaping for skin paints. UIPaint bundles an SKPaint with a letter spacing and a
 * WCShaper. WCShaper fills a HarfBuzz buffer according to the paint's text encoding, shapes it
 * with a HarfBuzz font built from the paint's typeface, and copies the resulting glyph ids and
 * positions into a positioned run of an SKTextBlob. The HarfBuzz font and the blob builder are
 * replaced on each call and kept in fields until the next call or Dispose.
 */
using System;
using System.Diagnostics;
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using HarfBuzzSharp;
using Buffer = HarfBuzzSharp.Buffer;

namespace WorldCreator3.UI.Skin.Shading
{
    public class UIPaint
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SKPaint _paint;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _letterSpacing;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WCShaper _shaper;

        public SKPaint Paint
        {
            get => _paint;
            set => _paint = value;
        }
        public float LetterSpacing
        {
            get => _letterSpacing;
            set => _letterSpacing = value;
        }
        public WCShaper Shaper
        {
            get => _shaper;
            set => _shaper = value;
        }
    }


    public class WCShaper : IDisposable
    {
        private Font _font;
        private Buffer _buffer;
        private SKTextBlobBuilder _blobBuilder;

        public void Dispose()
        {
            _font?.Dispose();
            _buffer?.Dispose();
            _blobBuilder?.Dispose();
        }

        /// <summary>
        /// Spacing is a percentage of the text size added after every glyph. A spacing of 10
        /// becomes 0.1, which at TextSize 20 adds 2 units per glyph.
        /// </summary>
        public SKTextBlob CreateBlob(Buffer buffer, float spacing, SKPaint paint)
        {
            spacing *= 0.01f;
            using (var blob = paint.Typeface.OpenStream(out var ttcIndex).ToHarfBuzzBlob())
            using (var face = new Face(blob, ttcIndex))
            {
                face.Index = ttcIndex;
                face.UnitsPerEm = paint.Typeface.UnitsPerEm;
                _font?.Dispose();
                _font = new Font(face);
                // The font is shaped at 512 units per em, and results are later scaled by TextSize
                // / 512. At TextSize 16, an advance of 512 becomes 16 units.
                _font.SetScale(512, 512);
                _font.SetFunctionsOpenType();
            }

            _buffer?.Dispose();
            _buffer = new Buffer();
            _blobBuilder?.Dispose();
            _blobBuilder = new SKTextBlobBuilder();

            float x = 0;
            float y = 0;

            // After shaping, the buffer's glyph infos hold glyph indices in Codepoint rather than
            // characters.
            _font.Shape(buffer, Array.Empty<Feature>());

            var count = buffer.Length;

            var info = buffer.GlyphInfos;
            var pos = buffer.GlyphPositions;

            float mult = paint.TextSize / 512f;
            // Horizontal values also take the paint's TextScaleX, while vertical ones use only
            // mult.
            float sx = mult * paint.TextScaleX;
            SKPoint[] points = new SKPoint[count];
            uint[] clusters = new uint[count];

            SKFont font = paint.ToFont();
            var positionedBuffer = _blobBuilder.AllocatePositionedRun(font, count, null);
            var glyphs = positionedBuffer.GetGlyphSpan();
            var positions = positionedBuffer.GetPositionSpan();

            for (int i = 0; i < count; ++i)
            {
                glyphs[i] = (ushort)info[i].Codepoint;
                // Y offsets are subtracted because HarfBuzz measures them upward, while Skia's y
                // axis points down.
                positions[i] = new SKPoint(x + pos[i].XOffset * sx, y - pos[i].YOffset * mult);
                x += pos[i].XAdvance * sx + spacing * paint.TextSize;
                y += pos[i].YAdvance * mult;
            }
            return _blobBuilder.Build();
        }

        public SKTextBlob CreateBlob(string text, float spacing, SKPaint paint)
        {
            // Before any earlier call the builder field is null, so null is returned.
            if (string.IsNullOrEmpty(text))
                return _blobBuilder?.Build();

            using (var buffer = new Buffer())
            {
                // The text is added using the paint's declared encoding. Any other encoding throws
                // NotSupportedException.
                switch (paint.TextEncoding)
                {
                    case SKTextEncoding.Utf8:
                        buffer.AddUtf8(text);
                        break;
                    case SKTextEncoding.Utf16:
                        buffer.AddUtf16(text);
                        break;
                    case SKTextEncoding.Utf32:
                        buffer.AddUtf32(text);
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Lets HarfBuzz infer direction, script and language from the added text before
                // shaping.
                buffer.GuessSegmentProperties();

                return CreateBlob(buffer, spacing, paint);
            }
        }
    }
}
