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
/// The distribution map export of the filter panel's rules, through its button and the save dialog.
/// </summary>
[Collection("Session")]
public class DistributionMapTests
{
    [Fact]
    public void TheRulesHeatMapIsSavedAsAGreyPngOfTheHeightMapsSize()
    {
        using var _ = Ui.BehindLogin();
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        Ui.ShowRootBiome("Filters");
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
        string path = Path.Combine(folder, "map.png");
        for (int run = 0; run < 2; run++)
        {
            // The export button closes the rules' preset bar.
            using (Ui.AnswerFileDialogs(path))
                Ui.Click(rules.Enumerate(false).OfType<PresetEditing.PresetSelectorBar>().Single().Last());

            // The save dialog answers with its first filter, the 8-bit one.
            byte[] png = File.ReadAllBytes(path);
            Assert.Equal(128u, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(64u, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(20)));
            Assert.Equal(8, png[24]);
            Assert.Equal(0, png[25]);
            // The rules' pass computes nothing on the renderer stand-in: its result, at the
            // terrain's 100 x 60 samples, gets a value of its own at each sample for the next run.
            WC.Renderer.Graphics.UpdateTexture(WC.Generator.HeatmapDistributionResources.FinalTexture, heat, 0, 0, 0, 100, 60, 1, 0, 0);
        }
        // Each sample lands at its own pixel (to an 8-bit step); the map's cells beyond the terrain stay black.
        using (var image = Image.Load<L16>(path))
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 128; x++)
                    Assert.InRange(image[x, y].PackedValue - (x < 100 && y < 60 ? heat[y * 100 + x] * 65535f : 0), -257, 257);
        Directory.Delete(folder, true);
    }
}
