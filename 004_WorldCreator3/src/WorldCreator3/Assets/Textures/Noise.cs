/*
 * Creates a 3D texture where each of the four float channels of every texel holds a seeded random
 * value in [0, 1). The noise is written on the CPU into a mapped staging texture, then copied to a
 * sampled texture with one command. The staging texture is disposed only after WaitForIdle,
 * because the copy reads from it. The fixed seed gives the same noise on every run at a given
 * size.
 */
using System;
using Veldrid;
using Veldrid.Utilities;

namespace WorldCreator3.Assets.Textures
{
    public static class Noise
    {
        // Simple 3d noise texture
        public static unsafe Texture Create(int width, int height, int depth)
        {
            var gd = WorldCreator.Renderer.Graphics;
            var stagingTextureDesc = new TextureDescription()
            {
                ArrayLayers = 1, Format = PixelFormat.R32_G32_B32_A32_Float, Width = (uint)width, Height = (uint)height,
                Depth = (uint)depth, MipLevels = 1,
                SampleCount = TextureSampleCount.Count1, Type = TextureType.Texture3D,
                Usage = TextureUsage.Staging
            };
            var st = gd.ResourceFactory.CreateTexture(stagingTextureDesc);
            // Reusing the description with only Usage changed keeps both textures the same size
            // and format, which the full-extent copy relies on.
            stagingTextureDesc.Usage = TextureUsage.Sampled;
            var t = gd.ResourceFactory.CreateTexture(stagingTextureDesc);
            
            // create noise
            var rng = new Random(35634578);
            var m = gd.Map(st, MapMode.Write);
            var d = (float*)m.Data.ToPointer();
            for (var z = 0; z < depth; z++)
            {
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        for (var i = 0; i < 4; i++)
                        {
                            // Texels run x fastest, then y, then z, with 4 floats each. For width
                            // 4 and height 4, texel (1,2,3) starts at (48+8+1)*4 = 228.
                            d[((z * height * width) + (y * width) + x) * 4 + i] = (float)rng.NextDouble();
                        }
                    }
                }
            }
            gd.Unmap(m.Resource);
            
            // copy result to new gpu texture to optimize it for gpu access
            var cl = WorldCreator.Renderer.Graphics.ResourceFactory.CreateCommandList();
            cl.Begin();
            cl.CopyTexture(st, 0, 0, 0, 0, 0, t, 0, 0, 0, 0, 0, (uint)width, (uint)height, (uint)depth, 1);
            cl.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
            gd.WaitForIdle();
            st.Dispose();
            return t;
        }
    }
}
