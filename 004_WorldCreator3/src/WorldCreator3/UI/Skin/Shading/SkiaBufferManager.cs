/*
 * Keeps shaped text blobs and SVG paths alive across frames and frees any entry that goes unused
 * for a whole frame. StartFrame marks every cached key as a removal candidate. Each Get hit
 * between StartFrame and EndFrame clears that key's mark. EndFrame disposes and drops whatever is
 * still marked. Entries created during a frame are never marked, so they survive at least until
 * the next EndFrame. The two caches share this frame bracket, so StartFrame and EndFrame must be
 * called in pairs.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using WorldCreator3.Util;

namespace WorldCreator3.UI.Skin.Shading
{
    public static class SkiaBufferManager
    {
        private static readonly List<int> openTextHash = new List<int>();
        private static readonly Dictionary<int, TextBlobEntry> textHashToWCShape = new Dictionary<int, TextBlobEntry>();
        private static WCShaper DefaultShaper;

        private static readonly List<int> _removeSVGs = new List<int>();
        private static readonly Dictionary<int, SKPath> _svgs = new Dictionary<int, SKPath>();

        /// <summary>
        /// The typeface contributes its family name, weight, width and slant to the key.
        /// </summary>
        private static int GetHashCode(string text, float size, bool fakebold, float spacing, SKTypeface font)
        {
            return HashCode.Combine(text, size, fakebold, spacing, font.FamilyName, font.FontWeight, font.FontWidth, font.FontSlant);
        }

        public static SKTextBlob Get(string text, float spacing, SKPaint paint)
        {
            var hash = GetHashCode(text, paint.TextSize, paint.FakeBoldText, spacing, paint.Typeface);
            // A hit takes the key off the candidate list, so the blob survives this frame's
            // EndFrame. List.Remove drops only the first matching key.
            if (textHashToWCShape.TryGetValue(hash, out var shape))
            {
                openTextHash.Remove(hash);
                return shape.blob;
            }
            // The shaper is created on the first cache miss and reused after that.
            DefaultShaper ??= new WCShaper();
            var blob = DefaultShaper.CreateBlob(text, spacing, paint);
            var wc = new TextBlobEntry(blob, text, paint.TextSize, paint.FakeBoldText, spacing, paint.Typeface);
            // The entry recomputes its key from the same arguments, so wc.hash equals hash and
            // later lookups hit it.
            textHashToWCShape.Add(wc.hash, wc);

            return blob;
        }

        public static void StartFrame()
        {
            // Every key cached so far becomes a removal candidate. Any key left on the list at
            // EndFrame is evicted.
            openTextHash.AddRange(textHashToWCShape.Keys);
            _removeSVGs.AddRange(_svgs.Keys);
        }

        public static void EndFrame()
        {
            // Keys still listed here were not requested since StartFrame. Remove with out returns
            // false for a key that is already gone, so no entry is disposed without being removed
            // first.
            foreach (var hash in openTextHash)
            {
                if (textHashToWCShape.Remove(hash, out var wc))
                    wc.Dispose();
            }
            openTextHash.Clear();

            foreach (var item in _removeSVGs)
            {
                if (_svgs.Remove(item, out var svg))
                    svg.Dispose();
            }
            _removeSVGs.Clear();
        }

        /// <summary>
        /// Looks up an SVG path by a caller-computed key. A hit clears its eviction mark the same
        /// way the text Get does.
        /// </summary>
        public static bool Get(int hash, out SKPath p)
        {
            if (_svgs.TryGetValue(hash, out p))
            {
                _removeSVGs.Remove(hash);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Dictionary.Add throws if the key is already cached, so callers should try Get first.
        /// </summary>
        public static void Add(int hash, SKPath p)
        {
            _svgs.Add(hash, p);
        }

        /// <summary>
        /// Holds the blob together with the inputs that produced it. Dispose releases only the
        /// blob; the typeface is left alone.
        /// </summary>
        private class TextBlobEntry : IDisposable
        {
            public readonly string text;
            public readonly float textSize;
            public readonly bool fakeBold;
            public readonly float Spacing;
            public readonly SKTypeface typeface;

            public readonly SKTextBlob blob;
            public readonly int hash;

            public TextBlobEntry(SKTextBlob blob, string text, float textSize, bool fakeBoldText, float spacing, SKTypeface typeface)
            {
                this.blob = blob;
                this.text = text;
                this.textSize = textSize;
                fakeBold = fakeBoldText;
                Spacing = spacing;
                this.typeface = typeface;
                hash = SkiaBufferManager.GetHashCode(this.text, this.textSize, fakeBold, Spacing, this.typeface);
            }

            public override int GetHashCode()
            {
                return hash;
            }

            public void Dispose()
            {
                blob?.Dispose();
            }
        }
    }

}
