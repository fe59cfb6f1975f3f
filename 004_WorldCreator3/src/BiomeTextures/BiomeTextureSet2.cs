/*
 * Configures three noise texture generators that share the Settings layout, then records all three
 * into one command list. The constructor gives each generator an octave count, a scale and a seed
 * for each channel, so the set is fully configured before Generate runs. Generate records the
 * base, mid and coarse noise in that order on the same CommandList.
 */
using System.Numerics;
using Veldrid;
using Veldrid.SPIRV;
using WorldCreator3.Generating.Biomes;

namespace BiomeTextures
{
    class BiomeTextureSet2
    {
        public readonly TextureGenerator<Settings> BaseNoise;
        public readonly TextureGenerator<Settings> MidNoise;
        public readonly TextureGenerator<Settings> CoarseNoise;
        // SceneView binds the three textures in order under this name; it is the middle one.
        public TextureGenerator<Settings> alvoSnfqnd => MidNoise;

        public BiomeTextureSet2()
        {
            this.BaseNoise = new TextureGenerator<Settings>(
                "worldnoise",
                PixelFormat.R32_G32_B32_A32_Float,
                "",
                false
            );
            
            // Parameters are set per channel: X, Y, Z and W each get their own octave count, scale
            // and seed, matching the four components of the float RGBA format.
            BaseNoise.Settings.Data.NoiseOctaves.X = 9;
            BaseNoise.Settings.Data.NoiseScale.X = 5;
            BaseNoise.Settings.Data.NoiseSeed.X = 0;
            
            BaseNoise.Settings.Data.NoiseOctaves.Y = 2;
            BaseNoise.Settings.Data.NoiseScale.Y = 5;
            BaseNoise.Settings.Data.NoiseSeed.Y = 5734;
            
            BaseNoise.Settings.Data.NoiseOctaves.Z = 2;
            BaseNoise.Settings.Data.NoiseScale.Z = 6;
            BaseNoise.Settings.Data.NoiseSeed.Z = 234534;
            
            BaseNoise.Settings.Data.NoiseOctaves.W = 3;
            BaseNoise.Settings.Data.NoiseScale.W = 7;
            BaseNoise.Settings.Data.NoiseSeed.W = 7655;
            
            // Unlike BaseNoise, this generator and CoarseNoise pass true as the last constructor
            // argument.
            this.MidNoise = new TextureGenerator<Settings>(
                "midNoise",
                PixelFormat.R32_G32_B32_A32_Float,
                "",
                true
            );
            
            MidNoise.Settings.Data.NoiseOctaves.X = 8;
            MidNoise.Settings.Data.NoiseScale.X = 5;
            MidNoise.Settings.Data.NoiseSeed.X = 0;
            
            MidNoise.Settings.Data.NoiseOctaves.Y = 7;
            MidNoise.Settings.Data.NoiseScale.Y = 8;
            MidNoise.Settings.Data.NoiseSeed.Y = 5352;
            
            MidNoise.Settings.Data.NoiseOctaves.Z = 7;
            MidNoise.Settings.Data.NoiseScale.Z = 7;
            MidNoise.Settings.Data.NoiseSeed.Z = 544;
            
            MidNoise.Settings.Data.NoiseOctaves.W = 7;
            MidNoise.Settings.Data.NoiseScale.W = 6;
            MidNoise.Settings.Data.NoiseSeed.W = 3523;
            
            this.CoarseNoise = new TextureGenerator<Settings>(
                "smallnoise",
                PixelFormat.R32_G32_B32_A32_Float,
                "",
                true
            );
            
            // Small Noise
            CoarseNoise.Settings.Data.NoiseOctaves.X = 1;
            // All three coarse channels share seed 3523 and scale 5 and differ only in octave
            // count, 1, 2 and 3. W is not assigned here, so it keeps whatever value the
            // generator's settings start with.
            CoarseNoise.Settings.Data.NoiseScale.X = 5;
            CoarseNoise.Settings.Data.NoiseSeed.X = 3523;
            
            CoarseNoise.Settings.Data.NoiseOctaves.Y = 2;
            CoarseNoise.Settings.Data.NoiseScale.Y = 5;
            CoarseNoise.Settings.Data.NoiseSeed.Y = 3523;
            
            CoarseNoise.Settings.Data.NoiseOctaves.Z = 3;
            CoarseNoise.Settings.Data.NoiseScale.Z = 5;
            CoarseNoise.Settings.Data.NoiseSeed.Z = 3523;
        }

        public void Generate(CommandList cl)
        {
            // The base noise gets sizes 512, 512, 1, while the other two get equal triples of 128
            // and 32. All three are recorded in this order on the single command list the caller
            // submits.
            BaseNoise.Generate(cl, 512, 512, 1);
            MidNoise.Generate(cl, 128, 128, 128);
            CoarseNoise.Generate(cl, 32, 32, 32);
        }
        
        /// <summary>
        /// Per-channel noise parameters held in each generator's Settings.Data. The field order
        /// sets the struct's sequential memory layout, so reordering the fields moves where each
        /// vector sits.
        /// </summary>
        public struct Settings
        {
            public WorldCreator3.Core.Types.StoreVector4<uint> NoiseSeed;
            public WorldCreator3.Core.Types.StoreVector4<uint> NoiseScale;
            public WorldCreator3.Core.Types.StoreVector4<uint> NoiseOctaves;
        }
    }
}
