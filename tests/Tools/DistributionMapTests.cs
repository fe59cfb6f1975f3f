using System.Buffers.Binary;
using DistributionEditor;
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
        string path = Path.Combine(folder, "map.png");
        // The export button closes the rules' preset bar.
        using (Ui.AnswerFileDialogs(path))
            Ui.Click(rules.Enumerate(false).OfType<PresetEditing.PresetSelectorBar>().Single().Last());

        // The save dialog answers with its first filter, the 8-bit one.
        byte[] png = File.ReadAllBytes(path);
        Assert.Equal(WC.Generator.FinalHeightMap.Width, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(WC.Generator.FinalHeightMap.Height, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(20)));
        Assert.Equal(8, png[24]);
        Assert.Equal(0, png[25]);
        Directory.Delete(folder, true);
    }
}
