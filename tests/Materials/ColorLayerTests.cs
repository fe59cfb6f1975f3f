using System.Numerics;
using SkiaSharp;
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

        // The layer list as its template (not in the shipped data) binds it: the list's state, its
        // item container (newest first) and the add button of the panel title in its Tag.
        var add = new Control { LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(40, 20) };
        var panel = new Control { LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(400, 400), LayoutDirection = LayoutDirection.Vertical, Tag = add };
        panel.Add(add);
        panel.Add(new Control { Name = "items", LayoutDirection = LayoutDirection.Vertical });
        panel.State = new ColorListState { Container = "items", Invert = true };
        panel.UpdateLayout(false);
        MaterialsPanel.Click(add);

        Assert.Equal(before + 1, layers.Count);
        TextureProperties layer = layers[^1];
        Assert.Same(layer, biomes.SelectedTexture);
        // The deferred rebuild of the new layer runs in the next frame.
        WC.Update();

        // Selecting the layer built its settings in the materials panel; the colour field's picker
        // (its template's state) writes the chosen colour through the field's data.
        Control color = MaterialsPanel.Root.FindControl(c => c.Name == "MaterialSettingsPanel").FindControl(c => c.DataObjectFunc?.Type == typeof(SKColor));
        var picker = new ColorPickerPopupState();
        color.State = picker;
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
