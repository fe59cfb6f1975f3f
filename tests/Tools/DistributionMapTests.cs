using System.Buffers.Binary;
using DistributionEditor;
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
        WC.Properties.TerrainBase.TerrainWidth = WC.Properties.TerrainBase.TerrainHeight = 64;
        WC.Generator.Generate();
        WC.Update();
        DistributionControl rules = Ui.Canvas.GetRoot().Enumerate(false).OfType<DistributionControl>()
            .Single(c => c.IsEnabledInHierarchy() && c.GetRoot == properties.Distribution.RootDistribution);

        string folder = Directory.CreateTempSubdirectory().FullName;
        foreach ((int filter, byte depth) in new[] { (1, (byte)8), (2, (byte)16) })
        {
            string path = Path.Combine(folder, $"map{filter}.png");
            rules.ExportDistributionMap((path, filter));

            byte[] png = File.ReadAllBytes(path);
            Assert.Equal(WC.Generator.FinalHeightMap.Width, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(WC.Generator.FinalHeightMap.Height, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(20)));
            Assert.Equal(depth, png[24]);
            Assert.Equal(0, png[25]);
        }
        Directory.Delete(folder, true);
    }
}
