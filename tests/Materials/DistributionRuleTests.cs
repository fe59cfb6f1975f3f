using DistributionEditor;
using Settings.Sliders;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class DistributionRuleTests
{
    // The button and the entries show hidden strings, which have no text here and so no width
    // to press on: the press goes to their own handlers, as the canvas hands it on.
    static void Press(Control control) =>
        control.InputEvent(InputEvent.MousePress(control.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None), false);

    [Fact]
    public void ARuleChosenFromTheAddPopupJoinsTheLayersDistributionAndItsSliderSetsIt()
    {
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        TextureProperties layer = biomes.RootBiome.TextureProperties[0];
        biomes.SelectedBiome = biomes.RootBiome;
        biomes.SelectedProperty = BiomeProperty.Materials;
        biomes.SelectedTexture = null;
        biomes.SelectedTexture = layer;
        WC.Update();

        UICanvas canvas = WC.UIManager.Canvases[0];
        Control root = canvas.GetRoot(UILayer.Default);
        var editor = root.FindControl(c => c.Name == "MaterialSettingsPanel").FindControl<DistributionControl>();
        // The rules box under the preset bar: its title row ends in the add button.
        Press(editor[1][0][^1]);

        // The popup lists the rule types; choosing one adds it after the frame.
        WC.Update();
        Control entry = canvas.GetRoot(UILayer.Overlay).FindControl(c => (c.Tag as DistributionState.DistributionObj)?.DistributionType == typeof(PerlinNoiseDistribution));
        Press(entry);
        WC.Update();
        var rule = Assert.IsType<PerlinNoiseDistribution>(Assert.Single(layer.Distribution.RootDistribution));

        // The new rule is selected and its settings shown: a press three quarters along the scale
        // slider's track (which the blank skin gives no height) sets the scale.
        WC.Update();
        SliderControl scale = editor.FindControl(c => c.Name == "Scale").FindControl<SliderControl>();
        Control track = scale.FindControl(c => c.Name == "MouseSlider");
        var at = new System.Numerics.Vector2(track.GlobalBounds.Left + track.GlobalBounds.Width * 0.75f, track.GlobalBounds.Center.Y);
        var press = InputEvent.MousePress(at, MouseButton.Left, SDL_Keymod.None);
        track.InputEvent(press, false);
        press.Dragged.UpdateDrag(InputEvent.MouseUp(at, MouseButton.Left, SDL_Keymod.None));
        Assert.InRange(rule.Scale, 0.6f, 0.9f);
    }
}
