/*
 * Holds a half-float single-channel ImageSharp image for an R16_Float Veldrid texture, with a mip
 * chain it can build itself. GenerateMipmaps resizes the original once per level down to 1×1.
 * CreateStagingTexture2D writes each level into a mappable staging texture, records GPU copies
 * into a sampled texture, and submits them in one command list. Size, format and level count all
 * derive from the stored image array.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Veldrid.ImageSharp
{
    public partial class ImageSharpTextureR16f : IImageSharpTexture
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly Image[] _images;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly PixelFormat _format;
        public Image[] Images { get => _images; }
        public uint Width => (uint)Images[0].Width;
        public uint Height => (uint)Images[0].Height;
        public PixelFormat Format => _format;
        /// <summary>
        /// Two bytes per pixel, matching HalfSingle and R16_Float; the upload code multiplies image
        /// width by this to get the bytes in one row.
        /// </summary>
        public uint PixelSizeInBytes => sizeof(short);
        public uint MipLevels { get => (uint)Images.Length; }

        public ImageSharpTextureR16f(
            Image<HalfSingle> image,
            bool mipmap = true) : this(image, mipmap, false)
        {
        }

        public ImageSharpTextureR16f(
            Image<HalfSingle> image,
            bool mipmap,
            bool srgb)
        {
            _format = PixelFormat.R16_Float;

            if (mipmap)
            {
                _images = GenerateMipmaps(image);
            }
            else
            {
                _images = new Image<HalfSingle>[] { image };
            }
        }

        /// <summary>
        /// Gives the same count GenerateMipmaps fills: 1 plus floor(log2) of the larger side, e.g.
        /// 300×200 gives 9.
        /// </summary>
        public static int ComputeMipLevels(int width, int height)
        {
            return 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2));
        }

        /// <summary>
        /// Integer halving per level, clamped at 1: GetDimension(300, 3) steps 300→150→75→37.
        /// </summary>
        public static int GetDimension(int largestLevelDimension, int mipLevel)
        {
            int ret = largestLevelDimension;
            for (int i = 0; i < mipLevel; i++)
            {
                ret /= 2;
            }
            return Math.Max(1, ret);
        }

        /// <summary>
        /// Level 0 is the original image itself, not a copy; each later level is a fresh Lanczos3
        /// resize of the original rather than of the previous level.
        /// </summary>
        internal static Image<HalfSingle>[] GenerateMipmaps(Image<HalfSingle> original)
        {
            int count = ComputeMipLevels(original.Width, original.Height);
            Image<HalfSingle>[] mipLevels = new Image<HalfSingle>[count];
            mipLevels[0] = original;

            int i = 1;
            int currentWidth = original.Width;
            int currentHeight = original.Height;
            // Halving both sides with a floor of 1 takes exactly as many steps as ComputeMipLevels
            // counts, so the array fills completely: 300×200 goes 150×100, 75×50, 37×25 … 2×1,
            // 1×1, filling indices 1 to 8.
            while (currentWidth != 1 || currentHeight != 1)
            {
                int newWidth = Math.Max(1, currentWidth / 2);
                int newHeight = Math.Max(1, currentHeight / 2);

                Image<HalfSingle> newImage = original.Clone(context => context.Resize(newWidth, newHeight, KnownResamplers.Lanczos3));

                mipLevels[i] = newImage;

                i++;
                currentWidth = newWidth;
                currentHeight = newHeight;
            }

            return mipLevels;
        }

        public Texture CreateDeviceTexture(GraphicsDevice gd, ResourceFactory factory)
        {
            return CreateDeviceTexture2D(gd, factory);
        }

        /// <summary>
        /// The staging texture is CPU-writable and the sampled one is what the caller receives;
        /// both share size, format and level count, so level i of one maps to level i of the other.
        /// </summary>
        private unsafe Texture CreateStagingTexture2D(GraphicsDevice gd, ResourceFactory factory)
        {
            var texture = factory.CreateTexture(TextureDescription.Texture2D(
                Width, Height, MipLevels, 1, Format,
                TextureUsage.Staging));

            var finalTexture = factory.CreateTexture(TextureDescription.Texture2D(
                Width, Height, MipLevels, 1, Format,
                TextureUsage.Sampled));

            var cl = gd.ResourceFactory.CreateCommandList();
            cl.Begin();
            for (uint i = 0; i < MipLevels; i++)
            {
                var imageSharpImage = _images[i] as Image<HalfSingle>;
                // A level whose image has no frames is skipped, so it is neither written nor
                // copied.
                if (imageSharpImage.Frames.Count == 0)
                {
                    continue;
                }

                var frame = imageSharpImage.Frames[0];
                // Pinning row 0 gives the start of the frame's pixels. The single block copy below
                // reads past that row, so it is used only when the rows lie back to back in memory.
                fixed (void* pin = &MemoryMarshal.GetReference(frame.PixelBuffer.DangerousGetRowSpan(0)))
                {
                    var map = gd.Map(texture, MapMode.Write, i);
                    uint srcWidth = (uint)(imageSharpImage.Width * PixelSizeInBytes);
                    uint dstWidth = srcWidth;

                    // The single block copy is used only when a GPU row has no padding and the
                    // frame is one contiguous buffer; e.g. a 100-pixel-wide level has 200 bytes
                    // per row, so a row pitch of 256 forces the row-by-row path.
                    if (dstWidth == map.RowPitch && frame.DangerousTryGetSinglePixelMemory(out _))
                    {
                        Unsafe.CopyBlock(map.Data.ToPointer(), pin, (uint)(imageSharpImage.Width * imageSharpImage.Height * PixelSizeInBytes));
                    }
                    else
                    {
                        for (uint y = 0; y < imageSharpImage.Height; y++)
                        {
                            // Destination rows start at multiples of RowPitch, while each copy
                            // writes only the 2 × width bytes of real pixels and leaves the
                            // padding untouched.
                            byte* dstStart = (byte*)((ulong)map.Data.ToPointer() + (y * map.RowPitch));
                            fixed (void* srcStart = &MemoryMarshal.GetReference(frame.PixelBuffer.DangerousGetRowSpan((int)y)))
                            {
                                Unsafe.CopyBlock(dstStart, srcStart, dstWidth);
                            }
                        }
                    }

                    // Unmapping ends CPU access to this level before the copy that reads it is
                    // recorded.
                    gd.Unmap(texture, i);
                    cl.CopyTexture(texture, 0, 0, 0, i, 0, finalTexture, 0, 0, 0, i, 0, (uint)imageSharpImage.Width, (uint)imageSharpImage.Height, 1, 1);
                }
            }
            cl.End();
            gd.SubmitCommands(cl);
            // The staging texture and command list are released only after submission, because the
            // recorded copies read from the staging texture.
            texture.Dispose();
            cl.Dispose();
            return finalTexture;
        }
    }
}
