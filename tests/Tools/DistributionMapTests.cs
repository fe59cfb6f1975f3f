using System.Buffers.Binary;
using DistributionEditor;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using WorldCreator3.Generating;
using WorldCreator3.Settings;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Tools;

/// <summary>
/// The distribution map export of the filter panel's rules, from the path and filter index that
/// the (Win32) save dialog returns.
/// </summary>
[Collection("Session")]
public class DistributionMapTests
{
    [Fact]
    public void TheRulesHeatMapIsWrittenAsAGreyPngOfTheHeightMapsSize()
    {
        using var _ = Ui.BehindLogin();
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        biomes.SelectedBiome = biomes.RootBiome;
        biomes.SelectedProperty = BiomeProperty.Filters;
        var properties = new FilterProperties();
        properties.Settings.Filter = (IFilter)Activator.CreateInstance(typeof(WC).Assembly.GetType("WorldCreator3.Generating.Filter.FilterTerrace")!)!;
        properties.Settings.Filter.Initialize();
        biomes.RootBiome.Filters.Add(properties);
        biomes.SelectedFilter = properties;
        // A 100 x 60 m terrain at 1 m: the height map rounds each side up to a power of two, 128 x 64.
        WC.Properties.TerrainBase.Precision = PrecisionEnum.Meter_1;
        WC.Properties.TerrainBase.TerrainWidth = 100;
        WC.Properties.TerrainBase.TerrainHeight = 60;
        WC.Generator.Generate();
        WC.Update();
        DistributionControl rules = Ui.Canvas.GetRoot().Enumerate(false).OfType<DistributionControl>()
            .Single(c => c.IsEnabledInHierarchy() && c.GetRoot == properties.Distribution.RootDistribution);

        string folder = Directory.CreateTempSubdirectory().FullName;
        float[] heat = Enumerable.Range(0, 100 * 60).Select(i => i / 6000f).ToArray();
        foreach ((int filter, byte depth) in new[] { (1, (byte)8), (2, (byte)16) })
        {
            string path = Path.Combine(folder, $"map{filter}.png");
            rules.ExportDistributionMap((path, filter));

            byte[] png = File.ReadAllBytes(path);
            Assert.Equal(128u, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(64u, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(20)));
            Assert.Equal(depth, png[24]);
            Assert.Equal(0, png[25]);
            // The rules' pass computes nothing on the renderer stand-in: its result, at the
            // terrain's 100 x 60 samples, gets a value of its own at each sample for the next run.
            if (depth == 8)
                WC.Renderer.Graphics.UpdateTexture(WC.Generator.HeatmapDistributionResources.FinalTexture, heat, 0, 0, 0, 100, 60, 1, 0, 0);
        }
        // Each sample lands at its own pixel; the map's cells beyond the terrain stay black.
        using (var image = Image.Load<L16>(Path.Combine(folder, "map2.png")))
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 128; x++)
                    Assert.Equal(x < 100 && y < 60 ? (ushort)(heat[y * 100 + x] * 65535f) : 0, image[x, y].PackedValue);
        Directory.Delete(folder, true);
    }
}
