using App.Controls.Toggle;
using Settings.Sliders;
using Tests.Tools;
using WorldCreator3;
using WorldCreator3.UI;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.UI;

/// <summary>
/// The main screen's Settings tab, built over WorldCreator.User.
/// </summary>
[Collection("Session")]
public class SettingsTabTests
{
    [Fact]
    public void TheSettingsTabsToggleAndTypedNumberChangeTheUserAndComeBackFromItsFile()
    {
        using var _ = Ui.BehindLogin();
        // The finally block puts back true and 60 and saves them, so the file does not keep this
        // test's values.
        User user = WC.User;
        try
        {
            // The last tab, past the space, shows the panel.
            Ui.Raise(Ui.Canvas.GetRoot().FindControl(c => c.Name == "tabContainer").Last(), nameof(Control.OnMouseDown));
            Control panel = Ui.Canvas.GetRoot().FindControl(c => c.Name == "MainPanel");
            Assert.True(panel.IsEnabledInHierarchy());
            // A category header shows its name and is as tall as that line of text.
            Control header = panel.FindControl(c => c.Name == "settingscontrolUserInterface");
            Assert.EndsWith("User Interface", header.GetText());
            Assert.InRange(header.GlobalBounds.Height, 1, 30);

            // Turns LimitFps from true to false.
            Ui.Raise(panel.FindControl(c => c is ToggleButton && c.Name == nameof(User.LimitFps)), nameof(Control.OnMouseDown));
            Control fps = panel.FindControl(c => c.Name == "settingscontrol" + nameof(User.TargetFps)).FindControl<SliderControl>().Textbox;
            fps.Focus();
            // The number box takes typed text after it is focused and double-clicked.
            Ui.Raise(fps, nameof(Control.OnDoubleClick));
            Ui.Type("30");
            Assert.Equal((false, 30), (user.LimitFps, user.TargetFps));

            user.Save();
            (user.LimitFps, user.TargetFps) = (true, 60);
            user.Load();
            Assert.Equal((false, 30), (user.LimitFps, user.TargetFps));
        }
        finally
        {
            (user.LimitFps, user.TargetFps) = (true, 60);
            user.Save();
        }
    }
}
