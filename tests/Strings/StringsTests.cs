using System.Reflection;
using WorldCreator3.Generating.Export;
using WorldCreator3.Settings;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Strings;

public class StringsTests
{
    /// <summary>
    /// Every key the string resources ask for has an entry: a plain key holds itself, a key from the
    /// hidden string table holds its placeholder, so no text reads as null; so do the enum captions.
    /// </summary>
    [Fact]
    public void NoStringResourceReadsAsNull()
    {
        PropertyInfo[] texts = typeof(WorldCreator3.Properties.Strings).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(p => p.PropertyType == typeof(string)).ToArray();

        Assert.All(texts, p => Assert.NotNull(p.GetValue(null)));
        Assert.Equal("Enum_Compression_Fastest", WorldCreator3.Properties.Strings.Enum_Compression_Fastest);
        Assert.StartsWith("str", WorldCreator3.Properties.Strings.Abbreviation_East);
        // A key built at run time: the caption of an enum value the UI shows.
        Assert.Equal("object_ProjectType_Folder", EnumMapping.MappingExtensions.ToDisplayString(WorldCreator3.Settings.ProjectType.Folder));
    }
}

/// <summary>
/// Code that formats or draws a text from the hidden string table, in the started program.
/// </summary>
[Collection("Session")]
public class HiddenTextTests(Tests.Session.SessionFixture session)
{
    [Fact]
    public void TheMapPanelOfABiomeRendersFramesWithoutAnError()
    {
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        BiomeProperty shown = biomes.SelectedProperty;
        Tests.Tools.Ui.ShowRootBiome("Map");
        long logged = Tests.Terrain.GenerateTests.LogLength(session);
        try
        {
            for (int i = 0; i < 3; i++) WC.Update();
            Assert.Empty(Tests.Terrain.GenerateTests.ErrorsSince(session, logged));
        }
        finally
        {
            biomes.SelectedProperty = shown;
        }
    }

    /// <summary>
    /// A file the texture exporter cannot open is reported in the log, and the run goes on to the
    /// next pipeline and ends.
    /// </summary>
    [Fact]
    public void AnExportToAPathThatCannotBeWrittenIsReportedAndTheRunEnds()
    {
        WorldCreator3.Generating.Export.Export export = WC.Properties.Export;
        ExportPreset kept = export.SelectedPreset;
        string keptFolder = export.ExportFolder;
        string dir = Directory.CreateTempSubdirectory().FullName;
        // A folder where the height map's file would be: it cannot be opened as a file.
        Directory.CreateDirectory(Path.Combine(dir, "height.raw"));
        ExportPreset preset = new() { Name = "Unwritable" };
        preset.ExportPipelines.Add(new HeightmapExportPipeline { Enabled = true, NamingConvention = "height%Format%", Format = new ExportInfoRaw() });
        preset.ExportPipelines.Add(new HeightmapExportPipeline { Enabled = true, NamingConvention = "second%Format%", Format = new ExportInfoRaw() });
        long logged = Tests.Terrain.GenerateTests.LogLength(session);
        try
        {
            WC.Generator.Generate();
            export.SelectedPreset = preset;
            export.ExportFolder = dir;

            export.ExportPreset();

            Assert.True(SpinWait.SpinUntil(() => export.ProgressHandler.Finished, 10000));
            Assert.Contains(Tests.Terrain.GenerateTests.ErrorsSince(session, logged), l => l.Contains(WorldCreator3.Properties.Strings.Error_OpenFileWriting));
            Assert.True(File.Exists(Path.Combine(dir, "second.raw")));
            WC.Update();
        }
        finally
        {
            export.SelectedPreset = kept;
            export.ExportFolder = keptFolder;
            Directory.Delete(dir, true);
        }
    }
}
