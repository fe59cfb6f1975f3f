/*
 * Builds a sampled 2D texture array from the eight images Noise/HDR_L_0.png through
 * Noise/HDR_L_7.png, with image i in layer i. A command list copies each loaded texture whole into
 * its layer. The method then waits for the GPU to go idle, so the array is filled when it is
 * returned.
 */
using System;
using TextureLoading;

namespace WorldCreator3.Assets.Textures
{
    public static class BlueNoiseLoader
    {
        public static Veldrid.Texture Load()
        {
            var mips = new Veldrid.Texture[8];
            for (var i = 0; i < mips.Length; i++)
            {
                mips[i] = TextureLoader.LoadTexture("Noise/HDR_L_" + i + ".png");
            }

            // Size and format are taken from the first image, so every later image must match them
            // for its full-size copy to fit its layer.
            var t = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new Veldrid.TextureDescription()
            {
                ArrayLayers = (uint)mips.Length,
                Depth = 1,
                Format = mips[0].Format,
                Width = mips[0].Width,
                Height = mips[0].Height,
                MipLevels = 1,
                SampleCount = Veldrid.TextureSampleCount.Count1,
                Type = Veldrid.TextureType.Texture2D,
                Usage = Veldrid.TextureUsage.Sampled
            });
            var cl = WorldCreator.Renderer.Graphics.ResourceFactory.CreateCommandList();
            cl.Begin();
            for (var i = 0; i < mips.Length; i++)
            {
                cl.CopyTexture(mips[i], 0, 0, 0, 0, 0, t, 0, 0, 0, 0, (uint)i, t.Width, t.Height, t.Depth, 1);
            }

            cl.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
            WorldCreator.Renderer.Graphics.WaitForIdle();
            return t;
        }
    }
}
