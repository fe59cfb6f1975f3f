/*
 * Keeps a square single-channel float texture whose side is 2^Subdivision for a biome's custom
 * base shape, and exposes it to compute shaders through a resource set bound as MapTex. Update
 * creates, resizes or releases that texture according to Created and Subdivision, and on first
 * creation uploads any values passed in through Data; reading Data copies the texture back to the
 * CPU. RebuildReference saves a reference copy and ResetFromReference restores it.
 * UpdateHeightTexture fills a second texture from the heightmap browser's tiles over the biome
 * map's target area. Dispose releases the textures and the resource set.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using Dispatch;
using Newtonsoft.Json;
using SettingsControls;
using Tuning;
using Veldrid;
using Vulkan;
using WorldCreator3.Core.Types;
using WorldCreator3.Map;
using WorldCreator3.Settings;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using Logger = WorldCreator3.Util.Logger;

namespace WorldCreator3.Generating;

public class CustomBaseShape : IDisposable
{
    [MemberNameControl(nameof (Enabled), PropertyChangedType.BaseShapeChanged)]
    public bool Enabled { get; set; }

    public bool Created { get; set; }

    public bool UseMap { get; set; }

    [RangeSliderControl(0.025f, 8f, false, nameof (HeightScale), PropertyChangedType.BaseShapeChanged)]
    public float HeightScale { get; set; }

    [JsonIgnore]
    public Texture Texture { get; private set; }

    [JsonIgnore]
    public ResourceSet ResourceSet { get; private set; }

    /// <summary>
    /// Snapshot of Texture set by RebuildReference or SetReference; ReferenceSubdivision holds the
    /// subdivision it was taken at, and ResetFromReference restores from it.
    /// </summary>
    [JsonIgnore]
    public Texture ReferenceTexture { get; private set; }

    [JsonIgnore]
    public int ReferenceSubdivision { get; private set; }

    /// <summary>
    /// The heightmap-derived texture that UpdateHeightTexture fills; it stays null until that
    /// method has run once.
    /// </summary>
    [JsonIgnore]
    public Texture? MapTexture => heightTexture;

    private bool dirty;
    private int lastSubdivision;
    private int subdivision;
    private Texture heightTextureStaging;
    private Texture heightTexture;
    /// <summary>
    /// Values given through the Data setter, one float per texel, held until Update next creates
    /// Texture from nothing; that creation consumes and clears them.
    /// </summary>
    private float[]? loadData = null;

    public int Subdivision
    {
        get => subdivision;
        set => subdivision = value;
    }

    private readonly List<ITile> tileNodes = new List<ITile>();

    public bool IsVisible() => Created && Enabled;

    public void SetReference(Texture tex, int subdivision)
    {
        ReferenceTexture = tex;
        ReferenceSubdivision = subdivision;
    }

    /// <summary>
    /// Reads Texture back synchronously: it copies Texture into a staging texture of the same
    /// shape, submits on a temporary command list, waits for the device, then copies Width*Height
    /// floats out of the mapped memory. Returns null when there is no texture.
    /// </summary>
    public float[]? GetData()
    {
        if (Texture == null)
            return null;

        GraphicsDevice graphicsDevice = WorldCreator.Renderer.Graphics;
        TextureDescription description = new TextureDescription(Texture.Width, Texture.Height, Texture.Depth,
            Texture.MipLevels, Texture.ArrayLayers, Texture.Format, TextureUsage.Staging, TextureType.Texture2D);

        Texture staging = graphicsDevice.ResourceFactory.CreateTexture(description);

        CommandList tempCommandList = graphicsDevice.ResourceFactory.CreateCommandList();
        graphicsDevice.WaitForIdle();

        tempCommandList.Begin();
        tempCommandList.CopyTexture(Texture, staging);
        tempCommandList.End();

        graphicsDevice.SubmitCommands(tempCommandList);
        graphicsDevice.WaitForIdle();

        // One float per texel, matching the R32_Float format that Update creates; a 512x512
        // texture yields 262144 values.
        float[] data = new float[(int) (Texture.Width * Texture.Height)];
        Marshal.Copy(graphicsDevice.Map(staging, MapMode.Read).Data, data, 0, data.Length);
        graphicsDevice.Unmap(staging);

        staging.Dispose();
        tempCommandList.Dispose();

        return data;
    }

    /// <summary>
    /// The getter reads from the GPU on every access; the setter only stores values for the next
    /// texture creation in Update.
    /// </summary>
    public float[] Data
    {
        get => GetData();
        set => loadData = value;
    }

    /// <summary>
    /// Takes ownership of tex: after waiting for the device it disposes the previous Texture and
    /// ResourceSet, then builds a resource set that binds tex as the compute-stage MapTex. Passing
    /// the current texture does nothing.
    /// </summary>
    public void SetTexture(Texture tex)
    {
        if (Texture == tex)
            return;
        var gd = WorldCreator.Renderer.Graphics;
        gd.WaitForIdle();
        Texture?.Dispose();
        Texture = tex;

        ResourceSet?.Dispose();

        ResourceSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
            gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription[]
                {
                    new ResourceLayoutElementDescription("MapTex", ResourceKind.TextureReadOnly,
                        ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding)
                })), tex));
    }

    /// <summary>
    /// Replaces the reference with a copy of Texture recorded on cl and records the current
    /// Subdivision; Texture must already exist.
    /// </summary>
    public void RebuildReference(CommandList cl)
    {
        ReferenceTexture?.Dispose();
        ReferenceTexture = Texture.Copy(cl);
        ReferenceSubdivision = Subdivision;
    }

    /// <summary>
    /// If the subdivision changed since the snapshot, Texture is first recreated at the reference
    /// size through Update, so that the copy has matching dimensions.
    /// </summary>
    public void ResetFromReference(Biome b, CommandList cl)
    {
        if (ReferenceSubdivision != Subdivision)
        {
            Subdivision = ReferenceSubdivision;
            Update(cl);
        }

        // Makes earlier compute-shader writes visible to the transfer before the copy runs.
        cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite,
            VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
        cl.CopyTexture(b.CustomBaseShape.ReferenceTexture, b.CustomBaseShape.Texture);
        // Makes the copied texels visible to later compute-shader reads and writes.
        cl.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite,
            VkPipelineStageFlags.Transfer, VkPipelineStageFlags.ComputeShader);
    }

    /// <summary>
    /// Brings Texture in line with Created and Subdivision. When the shape is not created and
    /// overrideCreate is false, any existing texture and its resource set are released. Otherwise a
    /// texture is created when missing or of a different width. Only creation from nothing uploads
    /// initial contents (zeros or loadData) through a staging texture; a resize does not upload.
    /// </summary>
    public void Update(CommandList cl, bool overrideCreate = false)
    {
        var begun = cl.CommandBufferBegun;
        GraphicsDevice gd = WorldCreator.Renderer.Graphics;
        if (!overrideCreate && !Created)
        {
            if (Texture != null)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(cl, begun, false);
                ResourceSet?.Dispose();
                Texture.Dispose();
                Texture = null;
            }
            return;
        }

        // Subdivision 10 gives a 1024x1024 texture.
        uint size = (uint) (1 << Subdivision);

        if (Texture == null || Texture.Width != size)
        {
            // Flushed before the old texture is disposed below.
            WorldCreator.Renderer.FlushCommandsAndWait(cl, begun, false);

            Texture?.Dispose();
            Texture gpuTexture = gd.ResourceFactory.CreateTexture(new TextureDescription(
                size, size, 1, 1, 1, PixelFormat.R32_Float,
                TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
            gpuTexture.Name = $"BaseBrowserTexture[{size}]";

            if (Texture == null)
            {
                Texture staging = gd.ResourceFactory.CreateTexture(new TextureDescription(
                    size, size, 1, 1, 1, PixelFormat.R32_Float,
                    TextureUsage.Staging, TextureType.Texture2D));
                staging.Name = $"BaseBrowserStagingTexture[{size}]";

                var mapped = gd.Map(staging, MapMode.Write);
                var data = new byte[size * size * 4];
                if (loadData != null)
                {
                    // Data is accepted only when it has exactly size*size floats, e.g. 262144 for
                    // Subdivision 9; otherwise the error is logged and zeros are uploaded.
                    // loadData is cleared in both cases.
                    if (loadData.Length * 4 == data.Length)
                        Buffer.BlockCopy(loadData, 0, data, 0, data.Length);
                    else
                        Logger.Log("Loading pre-existing but wrong sized custom base shape data", LogType.Error);
                    loadData = null;
                }
                Marshal.Copy(data, 0, mapped.Data, data.Length);
                gd.Unmap(staging);

                // If the caller had not begun cl, it is started here just for the copy and left
                // ended. If the caller had begun it, the recorded commands are submitted together
                // with the copy and cl is begun again afterwards, so the caller can keep
                // recording.
                if(!begun)
                    cl.Begin();
                cl.CopyTexture(staging, gpuTexture);
                cl.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(cl);
                // Waits so the staging texture is no longer in use when it is disposed.
                gd.WaitForIdle();
                staging.Dispose();
                if(begun)
                    cl.Begin();
            }

            Texture = gpuTexture;

            ResourceSet?.Dispose();
            ResourceSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription[]
                    {
                        new ResourceLayoutElementDescription("MapTex", ResourceKind.TextureReadOnly,
                            ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding)
                    })), Texture));
        }
    }

    /// <summary>
    /// Queues the rebuild through WorldCreator.DeferAction; when the action runs it records on the
    /// main command list, submits, and raises BaseShapeChanged.
    /// </summary>
    public void UpdateHeightTexture(Biome biome)
    {
        CommandList cl = WorldCreator.Renderer.MainCommandList;
        WorldCreator.DeferAction(() =>
        {
            cl.Begin();
            UpdateHeightTexture(cl, biome);
            cl.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
            WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
        });
    }

    /// <summary>
    /// Rebuilds heightTexture from the browser tiles that cover the biome map's target area. It
    /// scales each tile's heights by computedHeightScale, writes them into the mapped staging
    /// texture, and records a copy to heightTexture on cl.
    /// </summary>
    private unsafe void UpdateHeightTexture(CommandList cl, Biome biome)
    {
        uint size = (uint) (1 << Subdivision);
        if (heightTexture == null || heightTexture.Width != size || heightTexture.Height != size)
        {
            // Lets the GPU stop using the old textures before they are disposed.
            WorldCreator.Renderer.Graphics.WaitForIdle();
            heightTextureStaging?.Dispose();
            heightTexture?.Dispose();
            heightTextureStaging = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(
                new TextureDescription(size, size, 1, 1, 1, PixelFormat.R32_Float,
                    TextureUsage.Staging, TextureType.Texture2D));
            heightTexture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(size,
                size, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled, TextureType.Texture2D));
            heightTextureStaging.Name = "heightmapTextureStaging";
            heightTexture.Name = "heightmapTexture";
        }

        var texture = heightTextureStaging;

        RectF target =
            biome.Map.GetTargetArea(WorldCreator.SceneView.HeightmapBrowser,
                new RectF(0f, 0f, texture.Width, texture.Height), out float targetLevel);
        tileNodes.Clear();

        var browser = WorldCreator.SceneView.HeightmapBrowser;
        browser.CollectTiles(target, targetLevel, tileNodes);
        float tileZoomLevel = targetLevel;
        float tileLatitudeStart = target.Position.MercatorToLonLat().Y;
        float tileLatitudeEnd = target.RightBottom.MercatorToLonLat().Y;
        // Equatorial circumference in metres, used to work out the Web Mercator ground size of one
        // pixel.
        float earthCircumference = 40075016.0f;
        // Metres per pixel at a latitude are circumference * cos(lat) / 2^(zoom + log2(TileSize));
        // at zoom 0 with 256-pixel tiles on the equator this gives about 156543 m.
        float tileMeterSizeStart = earthCircumference * MathF.Cos(FloatExtensions.DegreesToRadians(tileLatitudeStart)) /
                                   MathF.Pow(2, tileZoomLevel + MathF.Log(browser.TileSize, 2));
        float tileMeterSizeEnd = earthCircumference * MathF.Cos(FloatExtensions.DegreesToRadians(tileLatitudeEnd)) /
                                 MathF.Pow(2, tileZoomLevel + MathF.Log(browser.TileSize, 2));
        // Averages the pixel size at the top and bottom edges of the target, because that size
        // shrinks as latitude grows.
        float tileMeterSize = (tileMeterSizeEnd + tileMeterSizeStart) * .5f;
        float targetWidth = (float)texture.Width * tileMeterSize / 1024f;
        // Heights are divided by targetWidth times the terrain height scale, where targetWidth is
        // the texture's ground width in metres divided by 1024.
        float computedHeightScale = 1.0f / (targetWidth * WorldCreator.Properties.TerrainBase.GetHeightScale());
        var mappedSurface = WorldCreator.Renderer.Graphics.Map(texture, MapMode.Write);
        float* pData = (float*) mappedSurface.Data.ToPointer();
        // Zero-fills the whole staging texture, so pixels that no tile covers read 0 rather than
        // values from the previous call.
        for (int x = 0; x < mappedSurface.SizeInBytes / 4u; x++)
            pData[x] = 0;

        float minHeight = float.MaxValue;
        uint pixels = texture.Width * texture.Height;
        foreach (ITile tileNode in tileNodes)
        {
            CPUTextureFloat data = tileNode.GetData<HeightData>().Data;

            // Stores column by column with y flipped: in a 4x4 texture, (x=1, y=0) lands at index
            // 1*4 + 3 - 0 = 7. It also tracks the lowest scaled value written.
            void SetFloat(int x, int y, float value)
            {
                float v = value * computedHeightScale;
                if (v < minHeight)
                    minHeight = v;
                pData[x * (long) texture.Width + (texture.Height - 1) - y] = v;
            }

            data.CopyTo(SetFloat, tileNode.Area, target, (int) texture.Width, (int) texture.Height);
        }

        // When the lowest written height is above 0, all values are shifted down by it; a minimum
        // of 0.2 turns 0.5 into 0.3. A negative minimum, or no tiles at all, leaves the data
        // unchanged.
        if (minHeight > 0 && minHeight != float.MaxValue)
        {
            for (int i = 0; i < pixels; i++)
                pData[i] -= minHeight;
        }

        WorldCreator.Renderer.Graphics.Unmap(texture);
        cl.CopyTexture(texture, heightTexture);
    }

    /// <summary>
    /// Releases the textures and the resource set and clears their references, so calling Dispose
    /// again does nothing.
    /// </summary>
    public void Dispose()
    {
        heightTexture?.Dispose();
        heightTextureStaging?.Dispose();
        Texture?.Dispose();
        ResourceSet?.Dispose();
        ReferenceTexture?.Dispose();
        
        heightTexture = null;
        heightTextureStaging = null;
        Texture = null;
        ResourceSet = null;
        ReferenceTexture = null;
    }
}
