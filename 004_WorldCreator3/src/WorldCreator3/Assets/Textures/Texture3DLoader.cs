/*
 * Creates a sampled 3D texture of 32-bit float RGBA texels from a file's raw bytes, by writing
 * them into a CPU-writable staging texture of the same size and copying that into the GPU texture
 * with a command list.
 */
using System;
using System.Runtime.InteropServices;
using Veldrid;
using WorldCreator3.Util;
using static WorldCreator3.WorldCreator;

namespace WorldCreator3.Assets.Textures;

public static class Texture3DLoader
{
    public static Texture Load(string path, int width, int height, int depth)
    {
        var data = ResourceHelper.LoadFileBytes(path);
        var desc = new TextureDescription
        {
            ArrayLayers = 1,
            Format = PixelFormat.R32_G32_B32_A32_Float,
            Width = (uint)width,
            Height = (uint)height,
            Depth = (uint)depth,
            MipLevels = 1,
            SampleCount = TextureSampleCount.Count1,
            Type = TextureType.Texture3D,
            Usage = TextureUsage.Staging
        };

        var graphics = Renderer.Graphics;

        var stagingTexture = graphics.ResourceFactory.CreateTexture(desc);

        desc.Usage = TextureUsage.Sampled;
        var texture = graphics.ResourceFactory.CreateTexture(desc);

        var map = graphics.Map<byte>(stagingTexture, MapMode.Write);
        // The bytes go in as stored, so the file should hold 16 bytes per texel, for example 1,024
        // bytes for 4x4x4.
        Marshal.Copy(data, 0, map.MappedResource.Data, data.Length);
        graphics.Unmap(stagingTexture);

        var commandList = Renderer.Graphics.ResourceFactory.CreateCommandList();
        commandList.Begin();
        commandList.CopyTexture(stagingTexture, 0, 0, 0, 0, 0, texture, 0, 0, 0, 0, 0, (uint)width, (uint)height, (uint)depth, 1);
        commandList.End();
        Renderer.Graphics.SubmitCommands(commandList);

        // The submitted copy must finish before the staging texture is disposed.
        Renderer.Graphics.WaitForIdle();
        stagingTexture.Dispose();

        return texture;
    }
}
