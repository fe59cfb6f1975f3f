/*
 * Loads an image through TextureLoader on a task. On the first GetTexture call after a successful
 * load, it builds a GPU texture and a small thumbnail. Resource paths finish loading inside the
 * constructor. File paths load in the background and then report WorldCreator.Change through
 * DeferAction. Each instance ends either Finished with a texture or FailedToLoad. Once the result
 * has been used, loadTask is cleared.
 */
using SixLabors.ImageSharp;
using SkiaSharp;
using TextureLoading;
using Veldrid;
using Veldrid.ImageSharp;
using WorldCreator3.Assets.Textures;
using WorldCreator3.Settings;
using Rgba32 = SixLabors.ImageSharp.PixelFormats.Rgba32;
using Image = SixLabors.ImageSharp.Image;

namespace WorldCreator3.Util;

public class UserTexture
{
    private          Texture      texture;
    private          SKImage      thumbnail;
    private          bool         finished;
    private          bool         failedToLoad;
    private          bool         onlyFirstChannel;
    private          Task<IImageSharpTexture> loadTask;
    public           SKImage      Thumbnail { get => thumbnail; private set => thumbnail = value; }
    public           bool         Finished { get => finished; private set => finished = value; }
    public           bool         FailedToLoad { get => failedToLoad; private set => failedToLoad = value; }

    /// <summary>
    /// The action is deferred after the load task completes, whether the load succeeded or not. If
    /// no task is left, the action is deferred immediately.
    /// </summary>
    public void OnLoadingFinished(Action<UserTexture> action)
    {
        if (loadTask != null)
        {
            loadTask.ContinueWith(_ => WorldCreator.DeferAction(() =>
            {
                action(this);
            }));
        }
        else
        {
            WorldCreator.DeferAction(() =>
            {
                action(this);
            });
        }
    }

    /// <summary>
    /// The texture is created lazily here. While the task is still running, or if it faulted, the
    /// method returns null without marking the instance finished.
    /// </summary>
    public Texture GetTexture()
    {
        if (FailedToLoad)
            return null;

        if (!Finished)
        {
            if (loadTask.IsCompletedSuccessfully)
            {
                // A null image from the loader counts as a failed load.
                if (loadTask.Result == null)
                {
                    FailedToLoad = true;
                    Finished        = true;
                    loadTask       = null;
                }
                else
                {
                    CreateDeviceTexture(loadTask.Result);
                    // Once FailedToLoad is set, every later call returns null at the first check.
                    if (texture == null)
                    {
                        FailedToLoad = true;
                        return null;
                    }

                    Finished  = true;
                    loadTask = null;
                }
            }
        }

        return texture;
    }

    public UserTexture(
        AssetPath path, bool srgb = false, bool onlyFirstChannel = false,
        PropertyChangedType changedType = PropertyChangedType.TextureSettingsChanged)
    {
        this.onlyFirstChannel = onlyFirstChannel;

        // Start is called below, so the task the loader returns must not have been started yet.
        loadTask = path.IsResource
            ? TextureLoader.LoadTextureFromResourceAsync(path.Path, srgb, path.RawImportSettings)
            : TextureLoader.LoadTextureAsync(path.Path, srgb, path.RawImportSettings);

        // The continuation is attached before Start, so it cannot miss the task's completion.
        if (changedType != PropertyChangedType.None && !path.IsResource)
        {
            loadTask.ContinueWith(_ => WorldCreator.DeferAction(() =>
            {
                WorldCreator.Change(changedType);
            }));
        }

        loadTask.Start();

        // Embedded resources block the constructor, so they are ready by the first GetTexture
        // call.
        if (path.IsResource)
            loadTask.Wait();
    }

    public void WaitForLoad() => loadTask?.Wait();

    private unsafe void CreateDeviceTexture(IImageSharpTexture image)
    {
        var device = WorldCreator.Renderer.Graphics;
        if (onlyFirstChannel)
        {
            // In single-channel mode, only Images[0] is converted to R8 and uploaded.
            var textureR8 = new ImageSharpTextureR8(image.Images[0].CloneAs<R8>(), true);
            texture = textureR8.CreateDeviceTexture(device, device.ResourceFactory);
        }
        else
            texture = image.CreateDeviceTexture(device, device.ResourceFactory);

        const int thumbSize       = 64;
        Image<Rgba32> imageForThumbnail = null;
        // The first level with a width or height of at most 64 is chosen. For levels 256x256,
        // 128x128 and 64x64 the result is 64x64, and a 1024x32 base level qualifies at once.
        foreach (var level in image.Images)
            if (level.Width <= thumbSize || level.Height <= thumbSize)
            {
                imageForThumbnail = level.CloneAs<Rgba32>();
                break;
            }

        thumbnail = SKImage.Create(new
            SKImageInfo(imageForThumbnail.Width, imageForThumbnail.Height, SKColorType.Rgba8888, SKAlphaType.Premul));

        // Rows are copied into the SKImage pixel memory as tightly packed RGBA. At width 64, row y
        // starts at y * 64 * 4 bytes, so row 1 starts at byte 256.
        var ptr = (nint)thumbnail.PeekPixels().GetPixels();

        for (var y = 0; y < imageForThumbnail.Height; y++)
        {
            var      sourceRow = imageForThumbnail.Frames[0].PixelBuffer.DangerousGetRowSpan(y);
            var dest      = new Span<Rgba32>((void*)((nint)ptr + y * sourceRow.Length * sizeof(Rgba32)), sourceRow.Length);
            sourceRow.TryCopyTo(dest);
        }
    }
}
