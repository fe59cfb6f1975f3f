/*
 * Decodes image data into Veldrid textures, either from embedded resources through ResourceHelper
 * or from files on disk. LoadTexture decodes and uploads at once on the renderer's graphics
 * device, while the two async methods only decode, picking raw, EXR or RGBA32 decoding, and leave
 * the upload to the caller. The async methods return tasks that have not been started, so the
 * caller must start them, and a failed load is logged and yields null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using Veldrid;
using Veldrid.ImageSharp;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using WorldCreator3;
using System.ComponentModel;

namespace TextureLoading
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal class TextureLoader
    {
        /// <summary>
        /// Runs once before the class is first used, so every decode through this class sees the
        /// contiguous-buffer setting.
        /// </summary>
        static TextureLoader()
        {
            SixLabors.ImageSharp.Configuration.Default.PreferContiguousImageBuffers = true;
        }

        public static Texture LoadTexture([Localizable(false)] String path)
        {
            using var stream = ResourceHelper.GetStream(path);
            var texture = new ImageSharpTextureRGBA16(stream);
            var gd = WorldCreator.Renderer.Graphics;
            // WorldCreator.Renderer must already be set up, since the device texture is created on
            // its graphics device.
            return texture.CreateDeviceTexture(gd, gd.ResourceFactory);
        }

        public static Task<Veldrid.ImageSharp.IImageSharpTexture> LoadTextureAsync([Localizable(false)] String path, bool mipmap, RawImportSettings? raw)
        {
            return new Task<IImageSharpTexture>(() => 
            {
                try
                {
                    using var stream = File.OpenRead(path);
                    // Raw settings take priority over the file extension, so a raw import of a
                    // ".xpexrtexture" file is still read as raw.
                    if (raw != null)
                        return new ImageSharpTextureRaw(stream, true, raw);
                    if (path.EndsWith(".xpexrtexture", StringComparison.InvariantCultureIgnoreCase))
                        return new ImageSharpTextureExr(stream, true);

                    return new ImageSharpTextureRgba32(stream, true, mipmap);
                }
                catch (Exception ex)
                {
                    Logger.Log("Failed to load texture from file stream", ex, LogType.Error);
                }

                // Reached only after an exception, so the task completes with a null result
                // instead of faulting.
                return null;
            });
        }

        public static Task<IImageSharpTexture> LoadTextureFromResourceAsync([Localizable(false)] String path, bool mipmap, RawImportSettings? raw)
        {
            return new Task<IImageSharpTexture>(() => 
            {
                try
                {
                    using var stream = ResourceHelper.GetStream(path);
                    
                    if (raw != null)
                        return new ImageSharpTextureRaw(stream, true, raw);

                    if (path.EndsWith(".xpexrtexture", StringComparison.InvariantCultureIgnoreCase))
                        return new ImageSharpTextureExr(stream, true);

                    return new ImageSharpTextureRgba32(stream, true, mipmap);
                }
                catch (Exception ex)
                {
                    Logger.Log("Failed to load texture from file stream", ex, LogType.Error);
                }

                return null;
            });
        }
    }
}
