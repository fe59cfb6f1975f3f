using System.Numerics;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util.Extensions;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.UI;

/// <summary>
/// The shipped control templates (Data/ui/template.xml) as the program loads them.
/// </summary>
[Collection("Session")]
public class TemplateTests
{
    /// <summary>
    /// Every template the code names by a plain key, with the state it gives its control and the
    /// children that state finds by fixed names (the names a state holds in its own properties
    /// are checked for every state). None sets a text, so a control keeps its own (a tab's caption).
    /// </summary>
    private static readonly Dictionary<string, (Type State, string[] Children)> Named = new()
    {
        ["textbox"] = (typeof(TextState), []),
        ["controlgeneraldecimal"] = (typeof(TextState), []),
        ["settingscontrolchild"] = (typeof(ColorPickerPopupState), ["colorpreview", "colortext"]),
        ["LabelProperty"] = (typeof(DropDownState), []),
        ["ExportTypeContainer"] = (typeof(ToggleState), []),
        ["slider"] = (typeof(RangeSliderState), []),
        ["Biome"] = (typeof(BiomeState), []),
        ["Content"] = (null, ["items"]),
        ["colorpickerpopup"] = (null, []), ["settingscontrolpropertycontrol"] = (null, []), ["PanelExpandable"] = (typeof(DropDownState), []),
        ["UI/tabs.xml"] = (null, []), ["UI/tabortab.xml"] = (null, []), ["UI/category.xml"] = (null, []),
        ["Header"] = (null, []), ["Button"] = (null, []), ["UIToggleButtonTemplate"] = (null, []),
        ["Shared.PropertyGroup.Name"] = (null, []), ["WMaterialSetting"] = (null, []),
        ["Controls/AttributeTemplate"] = (null, []), ["Controls/Text"] = (null, []),
        ["Controls/BP_2_Items"] = (typeof(SeedControlState), ["_seedtextbox"]),
        ["Controls/BP_ResetButton"] = (null, []), ["Controls/BP_PropertyChangedButton"] = (null, []),
        ["settingscontrolproperty"] = (null, []), ["MenuCategory"] = (null, []), ["MenuCategories"] = (null, []),
        ["ToolbarContainer"] = (null, []), ["BiomeSettings"] = (null, []), ["BiomeSettingsContainer"] = (null, []),
        ["DistributionSettings"] = (null, []),
    };

    [Fact]
    public void EveryTemplateTheCodeNamesGivesItsStateAndTheChildrenTheStateLooksUp()
    {
        Control root = WC.UIManager.Canvases[0].GetRoot(UILayer.Default);
        foreach ((string name, (Type state, string[] children)) in Named)
        {
            Control control = root.AddGet(new Control { TemplateControl = name, Text = "own" });
            try
            {
                Assert.True(WC.UIManager.Canvases[0].ControlTemplateFile.Get(name) != null, name);
                Assert.Equal(state, control.State?.GetType());
                Assert.Equal("own", control.Text);
                if (state != null) Assert.Same(control, control.State.GetControl());
                IEnumerable<string> looked = control.State?.GetType().GetProperties()
                    .Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.Name != nameof(TextState.TextboxStyle))
                    .Select(p => (string)p.GetValue(control.State)).Where(v => v != null) ?? [];
                foreach (string child in looked.Concat(children))
                    Assert.True(control.FindControl(c => c.Name == child) != null, $"{name}: {child}");
            }
            finally
            {
                control.Remove();
            }
        }
    }

    /// <summary>
    /// The map panel's position field and the export tab's area field, built off the canvas as
    /// settings panels are, build their boxes from the decimal template when first drawn: a north
    /// and an east box, and X, Y, width and height. Typing a latitude writes the position in
    /// Mercator units.
    /// </summary>
    [Fact]
    public void CoordinateAndAreaFieldsBuildTheirDecimalBoxesAndTypingWritesThePosition()
    {
        using var _ = Tests.Tools.Ui.BehindLogin();
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        BiomeProperty shown = biomes.SelectedProperty;
        Control root = WC.UIManager.Canvases[0].GetRoot(UILayer.Default);
        Control[] Boxes(Control field) => field.Where(c => c.TemplateControl == "controlgeneraldecimal").ToArray();
        void Open(string tab) => Tests.Tools.Ui.Raise(root.FindControl(c => c.Name == "tab" && c[0].Text == tab), nameof(Control.OnMouseDown));
        Open(WorldCreator3.Properties.Strings.MenuCategory_Export);
        Tests.Tools.Ui.Raise(root.FindControl(c => c.TemplateControl == "ExportListItem"), nameof(Control.OnMouseDown));
        Assert.Equal(4, Boxes(root.FindControl(c => c.State is AreaState)).Length);
        Open(WorldCreator3.Properties.Strings.MenuCategory_Biomes);
        Tests.Tools.Ui.ShowRootBiome("Map");
        try
        {
            Control[] boxes = Boxes(root.FindControl(c => c.State is CoordinateState));
            Assert.Equal(2, boxes.Length);
            float east = biomes.RootBiome.Map.Position.MercatorToLonLat().X;

            ((TextState)boxes[0].State).SetText("10", true);

            Vector2 expected = new Vector2(east, 10).LonLatToMercator();
            Assert.Equal(expected.X, biomes.RootBiome.Map.Position.X, 3);
            Assert.Equal(expected.Y, biomes.RootBiome.Map.Position.Y, 3);
        }
        finally
        {
            biomes.SelectedProperty = shown;
        }
    }
}
