using System.Reflection;
using Veldrid;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Generating.Filter.Base;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.Util;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Terrain;

/// <summary>
/// Filters and base shapes through a whole generation: frames until the generator is idle. The
/// passes compute nothing on the renderer stand-in; their CPU side (level steps, textures asked
/// of the generator, constants uploaded) runs.
/// </summary>
[Collection("Session")]
public class FilterGenerationTests(Tests.Session.SessionFixture session)
{
    private static void Generate()
    {
        int frames = 0;
        do WC.Update();
        while (WC.IsGenerating && ++frames < 100);
        Assert.False(WC.IsGenerating);
    }

    [Fact]
    public void EveryFilterOfThePopupIsAddedEnabledAndRunsThroughAGeneration()
    {
        Control list = FilterTests.FilterList();
        Generate();
        long logged = GenerateTests.LogLength(session);
        Type[] offered = typeof(FilterBase).Assembly.GetTypes()
            .Where(t => t.GetCustomAttribute<FilterAttribute>() is { Disable: false }).ToArray();

        foreach (var category in offered.GroupBy(t => t.GetCustomAttribute<FilterAttribute>()!.Category))
            for (int entry = 0; entry < category.Count(); entry++)
                FilterTests.AddFromCategory(list, category.Key, entry);
        Generate();

        List<FilterProperties> filters = WC.Properties.BiomeSettings.RootBiome.Filters;
        Assert.Equal(offered.OrderBy(t => t.Name), filters.Select(f => f.Settings.Filter.GetType()).OrderBy(t => t.Name));
        FieldInfo begun = typeof(FilterBase).GetField("generatorData", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Assert.All(filters, f => Assert.NotNull(begun.GetValue(f.Settings.Filter)));
        Assert.Empty(GenerateTests.ErrorsSince(session, logged));
    }

    [Fact]
    public void ANewFilterActsOnEveryLevelTillItsStepIsTurnedDownAndACopyKeepsItsSteps()
    {
        WC.NewProject(true);
        var props = new FilterProperties();
        props.Settings.Filter = new FilterTerrace();
        var filter = (FilterBase)props.Settings.Filter;
        // The finest precision has 13 steps; IsActive reads the slot after the step.
        Assert.All(Enumerable.Range(0, 13), step => Assert.True(filter.IsActive(step)));
        filter.LevelStep[4] = 0.01f;
        Assert.False(filter.IsActive(3));
        Assert.True(filter.IsActive(4));

        // As the list's duplicate copies it: the copy's steps replace the new filter's own.
        var copy = (FilterBase)Helper.WcDuplicate(props).Settings.Filter;
        Assert.Equal(filter.LevelStep, copy.LevelStep);

        // The rivers erosion needs rain on the level too.
        var rivers = new FilterParticleErosionRivers();
        rivers.RainLevels[3] = 0;
        Assert.False(rivers.IsActive(2));
        Assert.True(rivers.IsActive(3));
    }

    [Fact]
    public void ABiomesBaseShapeUploadsItsConstantsUnlessItsOperationIsNone()
    {
        WC.NewProject(true);
        Generate();
        Biome root = WC.Properties.BiomeSettings.RootBiome;
        root.BaseShape = new BaseShapeIslands { Seed = 7, Count = 5 };
        ManagedConstantBuffer constants = WC.Generator.BaseShapeGenerator.BaseShapeConstantBuffer;
        byte[] Uploaded()
        {
            MappedResource mapped = WC.Graphics.Map(constants.DeviceBuffer, MapMode.Read);
            var bytes = new byte[mapped.SizeInBytes];
            System.Runtime.InteropServices.Marshal.Copy(mapped.Data, bytes, 0, bytes.Length);
            WC.Graphics.Unmap(constants.DeviceBuffer);
            return bytes;
        }

        // The biome's operation from its panel's list.
        Tests.Tools.Ui.ShowRootBiome("BiomeButton");
        WC.Update();
        Control operation = WC.UIManager.Canvases[0].GetRoot(UILayer.Default).FindControl(c => c.DataObjectFunc is UIPropertyInfo p
            && p.ControlAttribute?.MemberName == nameof(Biome.Operation) && p.GetObject() == root);
        constants.Update(new byte[256]);
        operation.DataObjectFunc.SetData(BaseShapeOperation.None, true);
        Generate();
        Assert.All(Uploaded(), b => Assert.Equal(0, b));

        // A new biome's operation, which the generator draws.
        operation.DataObjectFunc.SetData(new Biome().Operation, true);
        Generate();
        byte[] uploaded = Uploaded();
        Assert.Equal(7 ^ root.Seed ^ WC.Properties.TerrainBase.Seed, BitConverter.ToUInt32(uploaded, 0));
        Assert.Equal(5, BitConverter.ToInt32(uploaded, 8));
    }
}
