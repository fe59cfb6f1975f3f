using SkiaSharp;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class ColorLayerTests
{
    [Fact]
    public void AColourLayerIsAddedItsColourSetAndCtrlZCtrlYUndoAndRedoTheAdd()
    {
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        biomes.SelectedBiome = biomes.RootBiome;
        List<TextureProperties> layers = biomes.RootBiome.TextureProperties;
        int before = layers.Count;

        // The panel's layer list: its template "Content" gives the item container and the panel
        // title's add button stands in its Tag; the filter list shares that template, so the list
        // state (newest first) is bound here, kept through later template updates. The button
        // shows a hidden string, which has no width to press on: its click is raised on it.
        biomes.SelectedProperty = BiomeProperty.Materials;
        WC.Update();
        Control list = MaterialsPanel.Root.FindControl(c => c.Name == "MaterialSettingsPanel").Parent.FindControl(c => c.TemplateControl == "Content");
        list.OverrideProperties.Add(nameof(Control.State));
        list.State = new ColorListState { Container = "items", Invert = true };
        var add = (Control)list.Tag;
        Tests.Terrain.BiomeTests.Raise(add, nameof(Control.OnClick), add, InputEvent.MouseUp(add.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None));

        Assert.Equal(before + 1, layers.Count);
        TextureProperties layer = layers[^1];
        Assert.Same(layer, biomes.SelectedTexture);
        // The deferred rebuild of the new layer runs in the next frame.
        WC.Update();

        // Selecting the layer built its settings in the materials panel; the colour field's picker
        // (the state of its template) writes the chosen colour through the field's data.
        Control color = MaterialsPanel.Root.FindControl(c => c.Name == "MaterialSettingsPanel").FindControl(c => c.DataObjectFunc?.Type == typeof(SKColor));
        var picker = (ColorPickerPopupState)color.FindControl(c => c.State is ColorPickerPopupState).State;
        picker.SetColor(SKColors.Red);
        Assert.Equal(SKColors.Red, layer.Settings.Color);

        // Ctrl+Z and Ctrl+Y through the main screen's key handling, routed as the canvas routes keys
        // when no dialog (here the login screen) covers it.
        Control screen = MaterialsPanel.Root.FindControl(c => c.Name == "toolScreenContainer");
        screen.InputEvent(InputEvent.KeyInput(SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl, InputState.Down), true);
        Assert.Equal(before, layers.Count);
        screen.InputEvent(InputEvent.KeyInput(SDL_Keycode.SDLK_y, SDL_Keymod.LeftControl, InputState.Down), true);
        Assert.Same(layer, layers[^1]);
    }
}
