using SkiaSharp;
using Tests.Tools;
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
public class ColorLayerTests
{
    [Fact]
    public void ColourLayersAreAddedTheirColourSetAndCtrlZCtrlYUndoAndRedoTheAdd()
    {
        using var _ = Ui.BehindLogin();
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        WC.NewProject(true);
        WC.Update();
        List<TextureProperties> layers = biomes.RootBiome.TextureProperties;
        int before = layers.Count;

        // The Materials button of the root biome's row opens its layer list; the list's add button
        // stands in its Tag. The button shows a hidden string, which has no width to press on:
        // its click is raised on it.
        Ui.ShowRootBiome("Materials");
        Assert.Equal(BiomeProperty.Materials, biomes.SelectedProperty);
        Control list = MaterialsPanel.Root.FindControl(c => c.State is ColorListState);
        var add = (Control)list.Tag;
        Ui.Click(add);
        Ui.Click(add);

        Assert.Equal(before + 2, layers.Count);
        TextureProperties layer = layers[^1];
        Assert.Same(layer, biomes.SelectedTexture);
        // The list shows the newest layer first.
        Assert.Equal(layers.AsEnumerable().Reverse(), list.FindControl(c => c.Name == "items").Select(c => c.GetFirstDataFunction().GetData()));

        // Selecting the layer built its settings in the materials panel; a click on the colour field
        // opens its picker, whose text box, typed into, writes the colour through the field's data
        // (without an undo step, as the picker records none).
        Control color = MaterialsPanel.Root.FindControl(c => c.Name == "MaterialSettingsPanel").FindControl(c => c.DataObjectFunc?.Type == typeof(SKColor));
        Ui.Click(color.FindControl(c => c.State is ColorPickerPopupState));
        Ui.Retype(Ui.Canvas.CurrentPopup.FindControl(c => c.State is TextState), "FF0000");
        Assert.Equal(SKColors.Red, layer.Settings.Color);

        // Ctrl+Z and Ctrl+Y through the main screen's key handling, routed as the canvas routes keys
        // when no dialog (here the login screen) covers it.
        Control screen = MaterialsPanel.Root.FindControl(c => c.Name == "toolScreenContainer");
        screen.InputEvent(InputEvent.KeyInput(SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl, InputState.Down), true);
        Assert.Equal(before + 1, layers.Count);
        screen.InputEvent(InputEvent.KeyInput(SDL_Keycode.SDLK_y, SDL_Keymod.LeftControl, InputState.Down), true);
        Assert.Same(layer, layers[^1]);
    }
}
