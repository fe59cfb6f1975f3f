/*
 * Holds the layout of a raw import file (dimensions, sample bit depth, byte order and leading
 * header bytes) and derives from it the total file size that layout implies.
 */
using IntegerRange;
using SettingsControls;
using SortableList;
using WorldCreator3.Generating.Export;

namespace WorldCreator3.Settings
{
    public class RawImportSettings
    {
        [IntegerRangeAttribute(0, 65536, nameof(Width), PropertyChangedType.Nothing)]
        public int Width { get; set; }
        [IntegerRangeAttribute(0, 65536, nameof(Height), PropertyChangedType.Nothing)]
        public int Height { get; set; }
        [SortableList(nameof(BitDepth), PropertyChangedType.Nothing, true)]
        public RawBitDepth BitDepth { get; set; }
        [MemberNameControl(nameof(BigEndian), PropertyChangedType.Nothing)]
        public bool BigEndian { get; set; }
        /// <summary>
        /// Can reach int.MaxValue; GetFileSize adds it to a long product, so the sum does not
        /// overflow.
        /// </summary>
        [IntegerRangeAttribute(0, int.MaxValue, nameof(HeaderSize), PropertyChangedType.Nothing)]
        public int HeaderSize { get; set; }
        public long GetFileSize()
        {
            // Treats the enum's underlying value as a shift of 8 bits: a value of 2 gives 8 << 2 =
            // 32 bits, divided by 8 is 4 bytes per pixel.
            int bytesPerPixel = (8 << (int)BitDepth) / 8;
            // Width is widened to long before multiplying, because 65536 × 65536 alone exceeds
            // int; for example 1024 × 1024 × 4 = 4,194,304 bytes plus HeaderSize.
            return HeaderSize + ((long)Width * Height * bytesPerPixel);
        }
        public RawImportSettings()
        {
            Width = 1024;
            Height = 1024;
            BitDepth = RawBitDepth.Float32;
            BigEndian = false;
            HeaderSize = 0;
        }
    }
}
