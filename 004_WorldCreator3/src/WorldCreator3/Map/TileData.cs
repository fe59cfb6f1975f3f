/*
 * Tile payloads wrap a Skia bitmap. Height tiles also carry float data, and disposing either type
 * releases only the bitmap.
 */
using SkiaSharp;
using System;
using WorldCreator3.Util;

namespace WorldCreator3.Map
{
    public interface ITileData : IDisposable
    {
        public SKBitmap SkiaBitmap { get; set; }
        /// <summary>
        /// Falls back to 256 when no bitmap is set.
        /// </summary>
        public int TileSize => SkiaBitmap?.Width ?? 256;
    }

    public class HeightData : ITileData { public SKBitmap SkiaBitmap { get; set; } public CPUTextureFloat Data { get; set; } public void Dispose() { SkiaBitmap?.Dispose(); } }
    public class ColorData : ITileData { public SKBitmap SkiaBitmap { get; set; } public void Dispose() { SkiaBitmap?.Dispose(); } }
}
