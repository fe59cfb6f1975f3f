/*
 * Loads a Substance package from disk, sets the output formats of its first instance by material
 * type, and turns finished render results into GPU textures and 200x200 UI thumbnails. The native
 * library reports each finished output through one static callback, which a static event fans out
 * to every set. Each set keeps only outputs of its own first instance and stores the raw result on
 * the deferred main-loop path. A stored result stays in its slot until both GetTexture and
 * GetThumbnail have consumed it. After that the slot is cleared and both getters return their
 * cached objects.
 */
using EnumMapping;
using SkiaSharp;
using SubstanceWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldrid;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using WorldCreator3.Util.Helpers;
using static WorldCreator3.Settings.SubstanceMaterialPattern;

namespace WorldCreator3.ThirdParty
{
    public class SubstanceTextureSet
    {
        /// <summary>
        /// Raw pixels of one finished output, with flags for whether the texture and the thumbnail
        /// have been built from it. The owning set nulls its slot once both flags are set.
        /// </summary>
        private class OutputResult
        {
            public readonly byte[] Data;
            public readonly int Width;
            public readonly int Height;
            public readonly SubstanceFormat Format;
            public readonly SubstanceChannelsOrder ChannelsOrder;

            public bool IsThumbnailUpdated { get; private set; }
            public bool IsTextureUpdated { get; private set; }

            public void MarkThumbnailUpdated() => IsThumbnailUpdated = true;
            public void MarkTextureUpdated() => IsTextureUpdated = true;

            public OutputResult(byte[] data, int width, int height, SubstanceFormat format, SubstanceChannelsOrder channelsOrder)
            {
                this.Data = data;
                this.Width = width;
                this.Height = height;
                this.Format = format;
                this.ChannelsOrder = channelsOrder;
            }
        }

        private readonly SubstancePackage package;
        /// <summary>
        /// Five slots each. The callback indexes them with the cast material type, while the
        /// getters index them with the cast ImportTextureType, so a given int must name the same
        /// texture in both enums.
        /// </summary>
        private readonly Texture[] textures = new Texture[5];
        private readonly SKImage[] thumbnails = new SKImage[5];
        private readonly OutputResult[] outputResults = new OutputResult[5];
        private bool dirty = true;

        public Preset Preset { get; private set; }
        public string Path { get; }
        public SubstancePackage Package => package;

        /// <summary>
        /// Reads the whole file into memory. Returns null when Substance.Load gives no package;
        /// file read errors are not caught here.
        /// </summary>
        public static SubstanceTextureSet Load(string path, string presetXml = null)
        {
            byte[] data = System.IO.File.ReadAllBytes(path);
            SubstancePackage package = Substance.Load(data);
            if (package != null)
                return new SubstanceTextureSet(package, path, presetXml);
            return null;
        }

        /// <summary>
        /// Every constructed set subscribes in its constructor. Each one receives all finished
        /// outputs and filters them in OnInstanceFinishedCallback.
        /// </summary>
        static event Action<OutputInstance> InstanceFinishedCallback;

        private SubstanceTextureSet(SubstancePackage package, string path, string presetXml)
        {
            this.package = package;

            // Both calls are null-conditional, so a missing preset or an instance-less package
            // skips the reset.
            Preset = Preset.ParsePreset(presetXml);
            Preset?.Reset(this.package?.GetInstances()?.FirstOrDefault());

            Path = path;

            InstanceFinishedCallback += OnInstanceFinishedCallback;

            foreach (OutputInstance oi in GetOutputs())
            {
                // Outputs whose channel use maps to None are disabled. The rest get formats that
                // GetTexture and GetThumbnail know how to convert: a single 32-bit float for
                // displacement, one byte for AO and roughness, sRGB RGBA for albedo, and the
                // default for others, which is treated downstream as 4-byte BGRA.
                SubstanceMaterialType smt = MappingExtensions.ToMaterialType(oi.GetChannelUse());
                if (smt == SubstanceMaterialType.None)
                    oi.SetEnabled(false);
                else
                {
                    oi.SetEnabled(true);
                    if (smt == SubstanceMaterialType.Displacement)
                    {
                        oi.OverrideFormat(SubstanceFormat.A32Sfloat);
                    }
                    else if (smt == SubstanceMaterialType.AmbientOcclusion)
                    {
                        oi.OverrideFormat(SubstanceFormat.R8Unorm);
                    }
                    else if (smt == SubstanceMaterialType.Roughness)
                    {
                        oi.OverrideFormat(SubstanceFormat.R8Unorm);
                    }
                    else if (smt == SubstanceMaterialType.Albedo)
                    {
                        oi.OverrideFormat(SubstanceFormat.R8G8B8A8Srgb);
                    }
                    else
                    {
                        oi.OverrideFormat(SubstanceFormat.Default);
                    }
                }
            }

            // The static flag makes the native callback register only once, on the first set
            // constructed.
            if (!initialized)
            {
                Substance.RegisterCallback(NativeCallback);
                initialized = true;
            }
        }

        /// <summary>
        /// File.Copy is called without overwrite, so an existing destination throws. The error is
        /// logged and the method returns false.
        /// </summary>
        public bool Copy(string destination)
        {
            try
            {
                System.IO.File.Copy(Path, destination);
            }
            catch (Exception e)
            {
                Logger.Log("Failed to copy packages", e, LogType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Invoked by the native library for each finished output and forwarded to every subscribed
        /// set.
        /// </summary>
        private static void NativeCallback(OutputInstance instance)
        {
            InstanceFinishedCallback?.Invoke(instance);
        }

        /// <summary>
        /// Compares the reported instance with == against each output of this package's first
        /// instance.
        /// </summary>
        private bool ContainsOutputInstance(OutputInstance instance)
        {
            foreach (OutputInstance oi in package.GetInstances().FirstOrDefault().GetOutputs())
            {
                if (oi == instance)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reading and storing the result is deferred via WorldCreator.DeferAction. A new result
        /// replaces any unconsumed one in its slot. The change notification prompts consumers to
        /// call the getters.
        /// </summary>
        private void OnInstanceFinishedCallback(OutputInstance u)
        {
            if (ContainsOutputInstance(u))
            {
                WorldCreator.DeferAction(() =>
                {
                    u.GetResult(out byte[] buf, out int width, out int height, out SubstanceFormat format, out SubstanceChannelsOrder order);
                    int textureType = (int)MappingExtensions.ToMaterialType(u.GetChannelUse());
                    // Null buffers are dropped, and so are types that cast to -1.
                    if (buf != null && textureType != -1)
                    {
                        outputResults[textureType] = new OutputResult(buf, width, height, format, order);
                        WorldCreator.Change(PropertyChangedType.TextureSettingsChanged);
                    }
                });
            }
        }

        /// <summary>
        /// Uploads only when a result is pending and not yet uploaded. Otherwise it returns the
        /// cached texture, which is null until the first upload.
        /// </summary>
        public Texture GetTexture(ImportTextureType textureType)
        {
            OutputResult ro = outputResults[(int)textureType];
            if (ro != null && !ro.IsTextureUpdated)
            {
                uint mipLevels = TextureHelper.ComputeMipLevels((uint)ro.Width, (uint)ro.Height);
                ResourceFactory factory = WorldCreator.Renderer.Graphics.ResourceFactory;
                PixelFormat pf;
                // Mirrors the format overrides set in the constructor. Default and any other
                // format is uploaded as BGRA8 UNorm.
                if (ro.Format == SubstanceFormat.A32Sfloat)
                {
                    pf = PixelFormat.R32_Float;
                }
                else if (ro.Format == SubstanceFormat.R8G8B8A8Srgb)
                {
                    pf = PixelFormat.R8_G8_B8_A8_UNorm_SRgb;
                }
                else if (ro.Format == SubstanceFormat.R8Unorm)
                {
                    pf = PixelFormat.R8_UNorm;
                }
                else
                {
                    pf = PixelFormat.B8_G8_R8_A8_UNorm;
                }
                Texture tex = textures[(int)textureType];
                // The cached texture is reused unless its size or pixel format changed. Pending
                // commands are flushed and awaited before disposal, so none still reference the
                // old texture.
                if (tex == null || tex.Width != ro.Width || tex.Height != ro.Height || tex.Format != pf)
                {
                    WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList, true);
                    tex?.Dispose();
                    textures[(int)textureType] = tex = factory.CreateTexture(new TextureDescription((uint)ro.Width, (uint)ro.Height, 1, mipLevels, 1, pf, TextureUsage.Sampled | TextureUsage.GenerateMipmaps, TextureType.Texture2D)); // image from substance has rowpitch = width without padding
                    tex.Name = "SubstanceTextureCache";
                }
                // The staging texture matches the target. Data is copied as one block at the
                // mapped pointer, then copied to the target and mipmapped. The final flush waits
                // for completion so the staging texture can be disposed when the using block ends.
                using (Texture stagingTexture = factory.CreateTexture(new TextureDescription((uint)ro.Width, (uint)ro.Height, 1, mipLevels, 1, pf, TextureUsage.Staging, TextureType.Texture2D)))
                {
                    stagingTexture.Name = "SubstanceStagingTexture";
                    MappedResource mr = WorldCreator.Renderer.Graphics.Map(stagingTexture, MapMode.Write);

                    Marshal.Copy(ro.Data, 0, mr.Data, ro.Data.Length);

                    WorldCreator.Renderer.Graphics.Unmap(stagingTexture);
                    WorldCreator.Renderer.MainCommandList.CopyTexture(stagingTexture, tex);
                    WorldCreator.Renderer.MainCommandList.GenerateMipmaps(tex);
                    WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList, true);

                    // Example: the callback stores a result, GetThumbnail builds the preview and
                    // sets its flag, then GetTexture uploads, sees the thumbnail flag, and clears
                    // the slot.
                    ro.MarkTextureUpdated();
                    if (ro.IsThumbnailUpdated)
                        outputResults[(int)textureType] = null;
                }
            }
            return textures[(int)textureType];
        }

        /// <summary>
        /// Deferred like the callback's store. After waiting for the GPU it disposes all cached
        /// textures and thumbnails. Invalidate then marks the outputs so new results can fill the
        /// emptied slots.
        /// </summary>
        public void Clear()
        {
            WorldCreator.DeferAction(() =>
            {
                WorldCreator.Renderer.FlushCommandsAndWait(null, true, false);
                for (int i = 0; i < 5; i++)
                {
                    outputResults[i] = null;
                    textures[i]?.Dispose();
                    textures[i] = null;
                    thumbnails[i]?.Dispose();
                    thumbnails[i] = null;
                }
                Invalidate();
            });
        }

        /// <summary>
        /// Builds a 200x200 preview from a pending result once, then returns the cached image.
        /// </summary>
        public unsafe SKImage GetThumbnail(ImportTextureType textureType)
        {
            OutputResult ro = outputResults[(int)textureType];
            if (ro != null && !ro.IsThumbnailUpdated)
            {
                SKImage thumb = thumbnails[(int)textureType];
                thumb?.Dispose();
                // The greyscale conversions below write the same byte to three channels, so RGBA
                // versus BGRA only matters for results passed through unchanged.
                SKColorType ct = ro.Format == SubstanceFormat.R8G8B8A8Srgb ? SKColorType.Rgba8888 : SKColorType.Bgra8888;
                byte[] localBuffer;
                if (ro.Format == SubstanceFormat.A32Sfloat) // format is 1 float (32 bits / channel), a full 4 byte float per texel - this is most likely displacement so it is fine to draw it with white/greyscale color in UI
                {
                    localBuffer = new byte[ro.Width * ro.Height * 4]; // convert into 4 byte per texel for skia
                    fixed (byte* pixels = ro.Data)
                    {
                        float* fpixels = (float*)pixels;
                        for (int i = 0; i < ro.Width * ro.Height; i++)
                        {
                            // Scales the float to 0..255 and truncates; for example, 0.5 gives
                            // 127.5, which becomes 127.
                            byte val = (byte)(fpixels[i] * (float)byte.MaxValue);
                            localBuffer[i * 4 + 0] = val;
                            localBuffer[i * 4 + 1] = val;
                            localBuffer[i * 4 + 2] = val;
                            localBuffer[i * 4 + 3] = byte.MaxValue;
                        }
                    }
                }
                else if (ro.Format == SubstanceFormat.R8Unorm) // format is 1 byte UNorm per texel - this is ao or roughness. draw it white/greyscale for UI
                {
                    localBuffer = new byte[ro.Width * ro.Height * 4]; // convert into 4 byte per texel for skia
                    fixed (byte* pixels = ro.Data)
                    {
                        for (int i = 0; i < ro.Width * ro.Height; i++)
                        {
                            byte val = pixels[i];
                            localBuffer[i * 4 + 0] = val;
                            localBuffer[i * 4 + 1] = val;
                            localBuffer[i * 4 + 2] = val;
                            localBuffer[i * 4 + 3] = byte.MaxValue;
                        }
                    }
                }
                else
                {
                    // Other formats are copied as they are, so their texels must already be 4
                    // bytes each to fill the image.
                    localBuffer = ro.Data;
                }

                // The full-size image receives the texels and is scaled into the 200x200 thumbnail
                // with medium filtering. It is then disposed, since only the small image is kept.
                thumb = SKImage.Create(new SKImageInfo(ro.Width, ro.Height, ct, SKAlphaType.Opaque));
                IntPtr pathfinderPointer = thumb.PeekPixels().GetPixels();
                Marshal.Copy(localBuffer, 0, pathfinderPointer, localBuffer.Length);
                SKImage thumbnail = thumbnails[(int)textureType] = SKImage.Create(new SKImageInfo(200, 200, ct, SKAlphaType.Opaque));
                thumb.ScalePixels(thumbnail.PeekPixels(), SKFilterQuality.Medium);
                thumb.Dispose();
                ro.MarkThumbnailUpdated();
                // Mirrors GetTexture: whichever getter runs second frees the raw buffer.
                if (ro.IsTextureUpdated)
                    outputResults[(int)textureType] = null;
            }
            return thumbnails[(int)textureType];
        }

        /// <summary>
        /// Marks every output of the first instance for re-rendering.
        /// </summary>
        public void Invalidate()
        {
            foreach (OutputInstance oi in GetOutputs())
                oi.Invalidate();
        }

        /// <summary>
        /// This and the next two methods use only the first instance of the package and yield null
        /// when it has none.
        /// </summary>
        public IEnumerable<OutputInstance> GetOutputs()
        {
            return package.GetInstances().FirstOrDefault()?.GetOutputs();
        }

        public IEnumerable<InputInstance> GetInputs()
        {
            return package.GetInstances().FirstOrDefault()?.GetInputs();
        }

        public IEnumerable<Preset> GetPresets()
        {
            return package.GetInstances().FirstOrDefault()?.GetPresets();
        }

        /// <summary>
        /// Passes the first instance to Substance.Render and discards the returned value. Results
        /// come back through the native callback.
        /// </summary>
        public void Render()
        {
            uint a = Substance.Render(package.GetInstances().FirstOrDefault());
        }

        /// <summary>
        /// Guards the one-time native callback registration in the constructor.
        /// </summary>
        static bool initialized = false;
    }
}
