using System.Text.RegularExpressions;
using Tests.Tools;
using WorldCreator3.Core.Types;
using WorldCreator3.UI;
using WorldCreator3.UI.Editor;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.UI;

/// <summary>
/// The main screen against the shipped UI data (Data/ui): every name it draws by is there, and
/// what its captions draw gets room.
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
}
