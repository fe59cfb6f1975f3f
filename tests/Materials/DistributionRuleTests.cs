using Settings.Sliders;
using Tests.Tools;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class DistributionRuleTests
{
    [Fact]
    public void ARuleChosenFromTheAddPopupJoinsTheLayersDistributionAndItsSliderSetsIt()
    {
        TextureProperties layer = WC.Properties.BiomeSettings.RootBiome.TextureProperties[0];
        var editor = MaterialsPanel.AddRule(MaterialsPanel.Show(layer), typeof(PerlinNoiseDistribution));
        var rule = Assert.IsType<PerlinNoiseDistribution>(layer.Distribution.RootDistribution.Last());

        // The new rule is selected and its settings shown: a press three quarters along the scale
        // slider's track (which the blank skin gives no height) sets the scale.
        WC.Update();
        SliderControl scale = editor.FindControl(c => c.Name == "settingscontrolScale").FindControl<SliderControl>();
        Control track = scale.FindControl(c => c.Name == "MouseSlider");
        var at = new System.Numerics.Vector2(track.GlobalBounds.Left + track.GlobalBounds.Width * 0.75f, track.GlobalBounds.Center.Y);
        var press = InputEvent.MousePress(at, MouseButton.Left, SDL_Keymod.None);
        track.InputEvent(press, false);
        press.Dragged.UpdateDrag(InputEvent.MouseUp(at, MouseButton.Left, SDL_Keymod.None));
        Assert.InRange(rule.Scale, 0.6f, 0.9f);

        // A press on the tree's root row selects the root rule; undo makes the new rule the
        // selection again.
        var tree = editor.FindControl<TreeView<DistributionProperty>>();
        Ui.Raise(tree, nameof(Control.OnMouseDown), InputEvent.MousePress(tree.Root[0].GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None));
        Assert.Same(layer.Distribution.RootDistribution, layer.Distribution.RootDistribution.Selected);
        Assert.True(ActionManager.Get.Undo());
        Assert.Same(rule, layer.Distribution.RootDistribution.Selected);
    }
}
