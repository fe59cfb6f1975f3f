using System.Reflection;
using System.Text.RegularExpressions;
using App.Ui.Projects;
using StartScreen;
using Tests.Tools;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI;
using WorldCreator3.UI.Editor;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.UI;

/// <summary>
/// The main screen against the shipped UI data (Data/ui) and string resources: every name it draws
/// by is there, and what its captions draw gets room.
/// </summary>
[Collection("Session")]
public class ScreenDataTests
{
    private static bool Plain(string name) => !string.IsNullOrWhiteSpace(name) && !Regex.IsMatch(name, @"^str\d+$");

    private static bool Overlap(RectF a, RectF b) => a.Left < b.Right && b.Left < a.Right && a.Top < b.Bottom && b.Top < a.Bottom;

    /// <summary>
    /// The controls keep apart and are at least as large as their captions draw.
    /// </summary>
    private static void Laid(IList<Control> controls)
    {
        foreach (Control c in controls)
        {
            RectF b = c.GlobalBounds;
            System.Numerics.Vector2 caption = c.Style.GetSize(c);
            Assert.True(b.Width >= caption.X && b.Height >= caption.Y && b.Height > 0, $"{c.Text}: {b.Width}x{b.Height}");
        }
        for (int i = 0; i < controls.Count; i++)
            for (int j = i + 1; j < controls.Count; j++)
                Assert.False(Overlap(controls[i].GlobalBounds, controls[j].GlobalBounds), $"{controls[i].Text} / {controls[j].Text}");
    }

    [Fact]
    public void EveryNameTheMainScreenDrawsByIsInTheDataAndTabsAndDialogButtonsGetRoom()
    {
        using var behind = Ui.BehindLogin();
        UICanvas canvas = Ui.Canvas;
        Control root = canvas.GetRoot(UILayer.Default);
        List<Control> tabs = root.FindControls(c => c.Name == "tab").ToList();
        var missing = new SortedSet<string>();
        // Each tab selected through its own handler, then the whole screen after the frame (a tab
        // change restyles the tab row). Placeholder names (str<n>) stand for hidden strings.
        foreach (Control tab in tabs.Append(tabs[0]))
        {
            Ui.Raise(tab, nameof(Control.OnMouseDown));
            foreach (Control c in root.Enumerate(true))
            {
                if (Plain(c.StyleName) && !canvas.Skin.Styles.TryGetValue(c.StyleName, out _))
                    missing.Add("style " + c.StyleName);
                if (Plain(c.TemplateControl) && canvas.ControlTemplateFile.Get(c.TemplateControl) == null)
                    missing.Add("template " + c.TemplateControl);
            }
        }
        Assert.Empty(missing);
        Assert.Equal(4, tabs.Count);
        Laid(tabs.Select(t => t[0]).ToList());

        // A dialog sizes to its question and buttons and stands in the middle of the screen.
        canvas.ShowDialog(UIDialog.CreateYesNoCancel("Save?", _ => { }));
        WC.Update();
        Control dialog = canvas.GetRoot(UILayer.Dialog)[0];
        Assert.True(dialog.GlobalBounds.Width > 0 && dialog.GlobalBounds.Height > 0);
        Assert.True(System.Numerics.Vector2.Distance(dialog.GlobalBounds.Center, canvas.GetRoot(UILayer.Dialog).GlobalBounds.Center) < 1);
        Laid(dialog[1].Append(dialog[0]).ToList());
    }

    /// <summary>
    /// Every tab, the root biome's panels, a filter from each category of the add popup, a rule from
    /// the rules popup and the start menu (F1, two recent projects) find a resource for each text
    /// they ask for, and the start menu finds each of its styles, placeholder names too, in the skin.
    /// </summary>
    [Fact]
    public void EveryPanelAndTheStartMenuFindTheirTextsAndTheStartMenuItsStyles()
    {
        using var behind = Ui.BehindLogin();
        string dir = Directory.CreateTempSubdirectory().FullName;
        List<Control> tabs = Ui.Canvas.GetRoot().FindControls(c => c.Name == "tab").ToList();
        foreach (Control tab in tabs.Append(tabs[0]))
            Ui.Raise(tab, nameof(Control.OnMouseDown));
        foreach (string panel in new[] { "Map", "CustomBaseShape", "BiomeButton" })
            Ui.ShowRootBiome(panel);
        Control filters = Tests.Terrain.FilterTests.FilterList();
        foreach (FilterCategory category in Enum.GetValues<FilterCategory>())
            Tests.Terrain.FilterTests.AddFromCategory(filters, category);
        TextureProperties layer = WC.Properties.BiomeSettings.RootBiome.TextureProperties[0];
        Tests.Materials.MaterialsPanel.AddRule(Tests.Materials.MaterialsPanel.Show(layer), typeof(PerlinNoiseDistribution));
        WC.Properties.Save(Path.Combine(dir, "Hills.wcp"), ProjectType.World, true);
        WC.Properties.Save(Path.Combine(dir, "Valley.wcp"), ProjectType.World, true);

        Ui.Press(Veldrid.Sdl2.SDL_Keycode.K_F1);
        var menu = Assert.IsType<StartMenu>(Ui.Canvas.GetRoot(UILayer.Dialog).Single());
        Assert.Equal(2, menu.FindControl<RecentProjectList>().Count(row => row.Enumerate(false).Any(c => c.Text?.StartsWith(dir) == true)));
        Assert.DoesNotContain(menu.Enumerate(true), c => !string.IsNullOrEmpty(c.StyleName) && !Ui.Canvas.Skin.Styles.TryGetValue(c.StyleName, out _));
        // The sample type of WidgetTests is the tests' own, its names none of the program's.
        IEnumerable<string> sample = typeof(WidgetTests.Sample).GetProperties()
            .SelectMany(p => p.GetCustomAttributes<ControlAttribute>()).Select(a => "settingscontrol" + a.MemberName);
        Assert.Empty(WorldCreator3.Util.Localization.GetMissingStrings().Except(sample));
        WC.NewProject(true);
        Directory.Delete(dir, true);
    }
}
