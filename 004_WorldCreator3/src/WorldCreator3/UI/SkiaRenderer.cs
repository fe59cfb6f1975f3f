/*
 * Connects Skia to the application's Vulkan device and gives UI drawing a Skia surface over a
 * render target texture. The constructor builds a Skia GPU context from the Vulkan handles.
 * Rebuild wraps a given texture in a new surface and canvas, and Begin and End bracket each frame
 * around the shared buffer manager. Rebuild has to run before Begin, because the canvas exists
 * only after it.
 */
using SkiaSharp;
using Veldrid;
using static WorldCreator3.WorldCreator;
using WorldCreator3.UI;
using WorldCreator3.UI.Skin.Shading;

namespace WorldCreator3.UI;

public class SkiaRenderer
{
    private SKSurface mSurface;
    private GRBackendRenderTarget mTarget;
    private SKCanvas mCanvas;
    private GRContext mContext;
    public SKCanvas Canvas => mCanvas;
    public SKSurface Surface => mSurface;
    public int Width { get; private set; }
    public int Height { get; private set; }
    public GRContext Context => mContext;

    public SkiaRenderer()
    {
        var vlkInfo = Graphics.GetVulkanInfo();

        var vi = new Vulkan.VkInstance(vlkInfo.Instance);
        var dev = new Vulkan.VkDevice(vlkInfo.Device);

        // Skia loads Vulkan functions through this callback: the name vkGetDeviceProcAddr is
        // looked up through the device wrapper, and every other name through the instance.
        var enterpriseBackendContext = new GRVkBackendContext()
        {
            VkInstance = vlkInfo.Instance,
            VkPhysicalDevice = vlkInfo.PhysicalDevice,
            VkDevice = vlkInfo.Device,
            VkQueue = vlkInfo.GraphicsQueue,
            GraphicsQueueIndex = vlkInfo.GraphicsQueueFamilyIndex,
            GetProcedureAddress = (name, instance, device) =>
                name == "vkGetDeviceProcAddr"
                    ? vi.GetDeviceProcAddr(dev, name)
                    : vi.GetInstanceProcAddr(vi, name)
        };
        mContext = GRContext.CreateVulkan(enterpriseBackendContext);
    }

    /// <summary>
    /// Builds Skia's description of a Vulkan texture by reading its image handle and its memory
    /// block's handle, size and offset by name through reflection. If a member isn't found, the
    /// chained call throws.
    /// </summary>
    public void GetTextureInfo(Texture tex, out GRVkImageInfo imageInfo)
    {
        var typ = tex.GetType();
        var memBlock = typ.GetProperty("Memory").GetValue(tex);
        Vulkan.VkImage img = (Vulkan.VkImage)typ.GetProperty("DeviceImage").GetValue(tex);
        Vulkan.VkDeviceMemory mem = (Vulkan.VkDeviceMemory)memBlock.GetType().GetField("DeviceMemory").GetValue(memBlock);
        ulong size = (ulong)memBlock.GetType().GetField("Size").GetValue(memBlock);
        ulong offset = (ulong)memBlock.GetType().GetField("Offset").GetValue(memBlock);
        
        
        // Tiling, layout, format and a single mip level are fixed here rather than read from the
        // texture.
        imageInfo = new GRVkImageInfo
        {
            ImageTiling = (uint)Vulkan.VkImageTiling.Linear,
            LevelCount = 1u,
            Image = img.Handle,
            ImageLayout = (uint)Vulkan.VkImageLayout.ShaderReadOnlyOptimal,
            Format = (uint)Vulkan.VkFormat.R8G8B8A8Unorm,
            Alloc = new GRVkAlloc
            {
                Flags = 0,
                Memory = mem.Handle,
                Offset = offset,
                Size = size,
            }
        };
    }
    public void Rebuild(Texture renderTarget)
    {
        // The old surface and target are released first, since each rebuild creates new ones for
        // the texture's current size.
        mSurface?.Dispose();
        mTarget?.Dispose();
        Width = (int)renderTarget.Width;
        Height = (int)renderTarget.Height;
        // Without a GPU (no Vulkan device, so no GRContext could be made) Skia draws on the CPU,
        // straight into the render target's mapped bytes; the mapping lives as long as the texture.
        if (mContext == null)
        {
            var mapped = Graphics.Map(renderTarget, MapMode.Write);
            mSurface = SKSurface.Create(new SKImageInfo(Width, Height, SKColorType.Rgba8888), mapped.Data, (int)mapped.RowPitch);
        }
        else
        {
        GetTextureInfo(renderTarget, out var imageInfo);

        mTarget = new GRBackendRenderTarget(Width, Height, 0, imageInfo);
        mSurface = SKSurface.Create(mContext, mTarget, GRSurfaceOrigin.TopLeft, SKColorType.Rgba8888);
        }

        mCanvas = mSurface.Canvas;

        // Each UI canvas drops its stored draw events once the new surface is set up.
        foreach (var canvas in WorldCreator.UIManager.Canvases)
        {
            canvas.ClearDrawEvents();
        }
    }

    public void Begin()
    {
        SkiaBufferManager.StartFrame();
        // Plus blending of opaque black adds nothing to the colour channels and saturates alpha,
        // so every pixel becomes opaque while its colour stays.
        using (var paint = new SKPaint())
        {
            paint.BlendMode = SKBlendMode.Plus;
            paint.Color = new SKColor(0,0,0, 255);
            mCanvas.DrawPaint(paint);
        }
    }

    public void End()
    {
        // Pending Skia drawing is flushed to the target before the buffer manager ends the frame.
        mCanvas.Flush();
        SkiaBufferManager.EndFrame();
    }
}
