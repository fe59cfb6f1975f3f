/*
 * Holds an image of struct values on the CPU as a chain of mip levels and resamples part of it
 * into a caller's destination. The constructor stores the given array as level 0 without copying
 * it and allocates the halved levels. GenerateMips fills each level from the one before and
 * records its size. CopyTo then picks one or two levels from the zoom ratio, samples them
 * bilinearly for each covered destination pixel and hands every value to a converter callback.
 */
using System;
using WorldCreator3.Core.Types;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;

namespace WorldCreator3.Util
{
    public abstract class CPUTexture<T> where T : struct
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public int MipLevels { get; private set; }

        /// <summary>
        /// Index 0 is full resolution and each later index is one halving smaller; every level is
        /// stored row-major as y * width + x.
        /// </summary>
        protected T[][] mips;
        /// <summary>
        /// Width and height of each level, matching mips by index.
        /// </summary>
        protected Point2[] sizes;

        public T[] GetMip(int idx) => mips[idx];

        public CPUTexture(T[] data, int width, int height)
        {
            this.Width = width;
            this.Height = height;
            MipLevels = (int)TextureHelper.ComputeMipLevels((uint)width, (uint)height);

            mips = new T[MipLevels][];
            mips[0] = data;

            sizes = new Point2[MipLevels];
            sizes[0] = new Point2(width, height);

            // Each level halves both sides with integer division, never below 1, e.g. 100x60 gives
            // 50x30, 25x15, 12x7. Sizes above level 0 are only set in GenerateMips, so call it before CopyTo.
            for (int level = 1; level < MipLevels; level++)
            {
                width = Math.Max(1, width / 2);
                height = Math.Max(1, height / 2);

                mips[level] = new T[width * height];
            }
        }

        public abstract void GenerateMips();

        public abstract void CopyTo(Action<int, int, float> converter, RectF srcArea, RectF destArea, int destWidth, int destHeight);
    }

    public class CPUTextureFloat : CPUTexture<float>
    {
        public CPUTextureFloat(float[] data, int width, int height) : base(data, width, height) { }

        /// <summary>
        /// Levels are built in ascending order because each one is a 2x2 box average of the level
        /// before it.
        /// </summary>
        public override void GenerateMips()
        {
            int width = Width;
            int height = Height;

            for (int level = 1; level < mips.Length; level++)
            {
                int oWidth = width;
                int oHeight = height;

                width = Math.Max(1, width / 2);
                height = Math.Max(1, height / 2);

                sizes[level] = new Point2(width, height);

                float[] data = mips[level - 1];
                float[] mip = mips[level];

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The second tap stays inside the previous level, so a 1-wide level reads
                        // its only column twice; with an odd width such as 5 halving to 2, the
                        // last column is not read.
                        int x1 = (x * 2 + 1).Min(oWidth - 1);
                        int y1 = (y * 2 + 1).Min(oHeight - 1);
                        mip[y * width + x] = (
                            data[y * 2 * oWidth + x * 2] +
                            data[y * 2 * oWidth + x1] +
                            data[y1 * oWidth + x * 2] +
                            data[y1 * oWidth + x1]) * 0.25f;
                    }
                }
            }
        }

        /// <summary>
        /// srcArea places this texture and destArea the output window in one shared space;
        /// converter receives destination pixel x, y and the blended value.
        /// </summary>
        public override void CopyTo(Action<int, int, float> converter, RectF srcArea, RectF destArea, int destWidth, int destHeight)
        {
            // Texels per destination pixel on each axis, e.g. Width 1024, srcArea.Width 1,
            // destWidth 256 and destArea.Width 1 give 4.
            float ratioToMipX = Width / srcArea.Width / (destWidth / destArea.Width);
            float ratioToMipY = Height / srcArea.Height / (destHeight / destArea.Height);

            var ratioToMipXY = srcArea.Size / destArea.Size;
            // The log2 of the smaller ratio, clamped to the existing levels, selects the level:
            // ratio 4 gives exactly 2, while ratio 3 gives about 1.585, so levels 1 and 2 blend
            // with lerpFac 0.585; magnification gives 0.
            float mipLevel = MathF.Max(MathF.Min(MathF.Log2(MathF.Min(ratioToMipX, ratioToMipY)), MipLevels - 1), 0);
            float lerpFac = mipLevel - (int)mipLevel;
            int mipIdxA = (int)mipLevel;
            // At the last level both indices point to the same level.
            int mipIdxB = (mipIdxA + 1).Min(mips.Length - 1);

            float[] mipA = mips[mipIdxA];
            float[] mipB = mips[mipIdxB];
            Point2 sizeA = sizes[mipIdxA];
            Point2 sizeB = sizes[mipIdxB];

            var mipStepA = srcArea.Position * new System.Numerics.Vector2(sizeA.X, sizeA.Y) / srcArea.Size;
            var mipStepB = srcArea.Position * new System.Numerics.Vector2(sizeB.X, sizeB.Y) / srcArea.Size;
            var mipStepC = srcArea.RightBottom * new System.Numerics.Vector2(sizeA.X, sizeA.Y) / srcArea.Size;
            var mipStepD = srcArea.RightBottom * new System.Numerics.Vector2(sizeB.X, sizeB.Y) / srcArea.Size;

            // C minus A equals the level size, so this is level texels per destination pixel;
            // level width 256, destWidth 256 and equal area sizes step one texel per pixel.
            var mipStepXY1 = (mipStepC - mipStepA) / new System.Numerics.Vector2(destWidth, destHeight) / ratioToMipXY;
            var mipStepXY2 = (mipStepD - mipStepB) / new System.Numerics.Vector2(destWidth, destHeight) / ratioToMipXY;

            // Start position in level texels, from how far destArea begins past srcArea; e.g.
            // srcArea at 0 with width 1, destArea at 0.25 and level width 256 start at texel 64.
            var offsetPos = (destArea.Position - srcArea.Position).Max(new System.Numerics.Vector2(0)) * new System.Numerics.Vector2(sizeA.X, sizeA.Y) / srcArea.Size;
            var offsetPos2 = (destArea.Position - srcArea.Position).Max(new System.Numerics.Vector2(0)) * new System.Numerics.Vector2(sizeB.X, sizeB.Y) / srcArea.Size;

            mipStepA = offsetPos;
            mipStepB = offsetPos2;

            var mipStepXY = mipStepA;
            var mipStepXY2_ = mipStepB;
            var size = sizeA;
            var size1 = sizeB;

            // The source rectangle in destArea's 0..1 coordinates, which is then passed to Clip
            // with the unit rectangle to bound the pixels written.
            var uv2 = (srcArea.Position - destArea.Position) / destArea.Size;
            var uv3 = (srcArea.RightBottom - destArea.Position) / destArea.Size;

            srcArea = new RectF(uv2.X, uv2.Y, uv3.X - uv2.X, uv3.Y - uv2.Y);
            var area2 = new RectF(0, 0, 1, 1);
            area2.Clip(ref srcArea);

            // Start uses size minus one and end uses the full size, so a rectangle from 0.5 to 1
            // on 100 pixels covers x from 49 up to 99.
            int xMin = (int)(srcArea.Position.X * (destWidth - 1));
            int yMin = (int)(srcArea.Position.Y * (destHeight - 1));
            int xMax = (int)(srcArea.Right * destWidth);
            int yMax = (int)(srcArea.Bottom * destHeight);

            for (int y = yMin; y < yMax; y++)
            {
                for (int x = xMin; x < xMax; x++)
                {
                    Point2 c1 = new Point2((int)mipStepXY.X, (int)mipStepXY.Y);
                    Point2 c2 = new Point2((int)mipStepXY2_.X, (int)mipStepXY2_.Y);

                    System.Numerics.Vector2 lerp = mipStepXY - new System.Numerics.Vector2(c1.X, c1.Y);
                    System.Numerics.Vector2 lerp2 = mipStepXY2_ - new System.Numerics.Vector2(c2.X, c2.Y);

                    // Neighbour taps stop at the last column and row, so filtering at an edge
                    // repeats the edge texel.
                    int x2 = (c1.X + 1).Min(size.X - 1);
                    int y2 = (c1.Y + 1).Min(size.Y - 1);

                    float s1 = WCMath.Lerp(
                        WCMath.Lerp(mipA[c1.Y * size.X + c1.X], mipA[c1.Y * size.X + x2], lerp.X),
                        WCMath.Lerp(mipA[y2 * size.X + c1.X], mipA[y2 * size.X + x2], lerp.X), lerp.Y);

                    int x3 = (c2.X + 1).Min(size1.X - 1);
                    int y3 = (c2.Y + 1).Min(size1.Y - 1);

                    float s2 = WCMath.Lerp(
                        WCMath.Lerp(mipB[c2.Y * size1.X + c2.X], mipB[c2.Y * size1.X + x3], lerp2.X),
                        WCMath.Lerp(mipB[y3 * size1.X + c2.X], mipB[y3 * size1.X + x3], lerp2.X), lerp2.Y);

                    // Blends the two levels' bilinear samples by the fractional part of the mip
                    // level.
                    float val = WCMath.Lerp(s1, s2, lerpFac);

                    converter(x, y, val);

                    // Positions advance by the per-pixel step but are capped at the last texel; at
                    // the end of a row X returns to its start and Y advances by one step.
                    mipStepXY.X = MathF.Min(mipStepXY.X + mipStepXY1.X, size.X - 1);
                    mipStepXY2_.X = MathF.Min(mipStepXY2_.X + mipStepXY2.X, size1.X - 1);
                }

                mipStepXY.X = mipStepA.X;
                mipStepXY2_.X = mipStepB.X;

                mipStepXY.Y = MathF.Min(mipStepXY.Y + mipStepXY1.Y, size.Y - 1);
                mipStepXY2_.Y = MathF.Min(mipStepXY2_.Y + mipStepXY2.Y, size1.Y - 1);
            }
        }
    }
}
