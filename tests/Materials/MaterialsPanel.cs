using DistributionEditor;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

/// <summary>
/// The materials panel of the started program, reached as the user reaches it: the root biome,
/// its materials, one of its layers.
/// </summary>
internal static class MaterialsPanel
{
    public static Control Root => WC.UIManager.Canvases[0].GetRoot(UILayer.Default);

    public static Control Show(TextureProperties layer)
    {
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        Tests.Tools.Ui.ShowRootBiome("Materials");
        biomes.SelectedTexture = null;
        biomes.SelectedTexture = layer;
        WC.Update();
        return Root.FindControl(c => c.Name == "MaterialSettingsPanel");
    }

    /// <summary>
    /// A click routed as the canvas routes it, from the control itself (the login screen covers
    /// the canvas here), after the panel is scrolled down to it as the user scrolls.
    /// </summary>
    public static void Click(Control control)
    {
        Control view = control.FindParent(c => c.VerticalScroll);
        if (view != null && control.GlobalBounds.Bottom > view.GlobalBounds.Bottom)
        {
            view.VerticalScrollOffset += control.GlobalBounds.Bottom - view.GlobalBounds.Bottom;
            WC.Update();
        }
        var press = InputEvent.MousePress(control.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None);
        control.InputEvent(press, true);
        control.InputEvent(InputEvent.MouseUp(control.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None), true);
    }

    /// <summary>
    /// The add button and the popup entries show hidden strings, which have no text here and so no
    /// width to press on: the press goes to their own handlers.
    /// </summary>
    public static void Press(Control control) =>
        control.InputEvent(InputEvent.MousePress(control.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None), false);

    /// <summary>
    /// The layer's rules editor: its add button (ending the title row of the rules box under the
    /// preset bar) opens the popup of rule types, and the chosen one is added after the frame.
    /// </summary>
    public static DistributionControl AddRule(Control panel, Type rule)
    {
        var editor = panel.FindControl<DistributionControl>();
        Press(editor[1][0][^1]);
        WC.Update();
        Press(WC.UIManager.Canvases[0].GetRoot(UILayer.Overlay).FindControl(c => (c.Tag as DistributionState.DistributionObj)?.DistributionType == rule));
        WC.Update();
        return editor;
    }
}
