using GradientEditor2;
using PresetEditing;
using SkiaSharp;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class GradientTests
{
    [Fact]
    public void DraggingAGradientSegmentOntoAnotherSwapsTheirColours()
    {
        // A layer with its own gradient: red in the first segment, blue in the third.
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        TextureProperties layer = biomes.RootBiome.TextureProperties[0];
        GradientAsset gradient = layer.Settings.GradientInfo.GradientAsset;
        layer.Settings.GradientInfo.GradientType = GradientType.Custom;
        gradient.UpdateGradient(_ => SKColors.Red, 0, false);
        gradient.UpdateGradient(_ => SKColors.Blue, 2, false);
        Tests.Tools.Ui.ShowRootBiome("Materials");
        biomes.SelectedTexture = null;
        biomes.SelectedTexture = layer;
        WC.Update();
        WC.Update();

        Control root = WC.UIManager.Canvases[0].GetRoot(UILayer.Default);
        GradientEditorControl editor = root.FindControl<GradientEditorControl>();
        Control[] segments = editor.FindControls(c => c.Name == "segmentControl").ToArray();
        var from = segments[0].GlobalBounds.Center;
        var to = segments[2].GlobalBounds.Center;

        // Press on the first segment, move the mouse to the third and release there; the UI
        // manager hands the release to the dragged control.
        var press = InputEvent.MousePress(from, MouseButton.Left, SDL_Keymod.None);
        root.InputEvent(press, true);
        WC.CursorPosition = to;
        WC.Update();
        var release = InputEvent.MouseUp(to, MouseButton.Left, SDL_Keymod.None);
        root.InputEvent(release, true);
        press.Dragged.UpdateDrag(release);

        Assert.All(gradient.GetGradientData(0), c => Assert.Equal(SKColors.Blue, c));
        Assert.All(gradient.GetGradientData(2), c => Assert.Equal(SKColors.Red, c));
        // The scene's gradient texture is rebuilt from the new colours (B8G8R8A8).
        byte[] texels = Tests.Imaging.MipmapTests.ReadLevel(WC.Renderer.Graphics, gradient.GetTexture(), 0);
        Assert.Equal(new byte[] { 255, 0, 0, 255 }, texels[..4]);
    }

    /// <summary>
    /// By pointer: a segment pressed shows its settings with a preset bar, whose edit button opens
    /// the preset popup over the segment's Blend dropdown; the popup's button, pressed, turns into
    /// its name box instead of the dropdown opening its list.
    /// </summary>
    [Fact]
    public void APresetPopupButtonTakesThePressBeforeTheDropdownUnderIt()
    {
        using var _ = Tests.Tools.Ui.BehindLogin();
        TextureProperties layer = WC.Properties.BiomeSettings.RootBiome.TextureProperties[0];
        layer.Settings.GradientInfo.GradientType = GradientType.Custom;
        GradientEditorControl editor = MaterialsPanel.Show(layer).FindControl<GradientEditorControl>();
        Tests.Tools.Ui.Tap(editor.FindControls(c => c.Name == "segmentControl").ElementAt(1));
        Tests.Tools.Ui.Tap(editor.FindControl<PresetSelectorBar>()[0]);
        WC.Update(); // the popup is placed once laid out
        var popup = Assert.IsType<ProjectPresetList>(Tests.Tools.Ui.Canvas.CurrentPopup);
        TextInputButton button = popup.FindControl<TextInputButton>();
        Assert.NotNull(MaterialsPanel.Root.Pick(button.GlobalBounds.Center).FindParent(c => c.Name == "OperationMode"));
        Tests.Tools.Ui.Tap(button);
        Assert.Same(popup, Tests.Tools.Ui.Canvas.CurrentPopup);
        Assert.True(button.FindControl<TextInput.TextBox>().Enabled);
    }
}
