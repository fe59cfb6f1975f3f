using System.Numerics;
using System.Reflection;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Terrain;

/// <summary>
/// The biome tree of the biomes tab, as WorldCreator.NewProject builds it, driven through its own
/// handlers: the add button, Ctrl+C / Ctrl+V, dragging and the file drop.
/// </summary>
[Collection("Session")]
public class BiomeTests(Tests.Session.SessionFixture session, Xunit.Abstractions.ITestOutputHelper o)
{
    /// <summary>
    /// Reads a private delegate field of Control by name and invokes it; if no handler was set, the
    /// null delegate throws.
    /// </summary>
    internal static void Raise(Control c, string name, params object[] args)
        => ((Delegate)typeof(Control).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(c))!.DynamicInvoke(args);

    private static TreeView<Biome> NewProjectTree()
    {
        // The Update after NewProject builds the tree, and the root starts with no child biomes.
        WC.NewProject(true);
        WC.Update();
        return WC.UIManager.Canvases[0].GetRoot(UILayer.Default).FindControl<TreeView<Biome>>();
    }

    private static void AddBiome(TreeView<Biome> tree)
    {
        // The add button is the first control styled "Button" inside the first child of the tree's
        // parent.
        Control add = tree.Parent[0].FindControl(c => c.StyleName == "Button");
        Raise(add, nameof(Control.OnClick), add, InputEvent.MousePress(add.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None));
    }

    private static Vector2 TitleAt(TreeView<Biome> tree, Biome biome, float part)
    {
        var title = tree.FindTreeViewElement(b => b == biome).TitleBounds;
        // The point is 5 px in from the title's left edge, at a fraction of its height: 0.1 is in
        // the upper third, 0.5 in the middle and 0.9 in the lower third.
        return new Vector2(title.Left + 5, title.Top + title.Height * part);
    }

    private static void Key(TreeView<Biome> tree, SDL_Keycode key)
    {
        // The tree is focused first so it takes the key; Left Control is held, as in Ctrl+C and
        // Ctrl+V.
        tree.Focus();
        Raise(tree, nameof(Control.OnKeyInput), tree, InputEvent.KeyInput(key, SDL_Keymod.LeftControl, InputState.Press));
    }

    [Fact]
    public void BiomesAreAddedCopiedDraggedUnderAnotherAndDeleted()
    {
        var tree = NewProjectTree();
        Biome root = WC.Properties.BiomeSettings.RootBiome;
        AddBiome(tree);
        AddBiome(tree);
        Assert.Equal(2, root.Count);
        Biome a = root[0], b = root[1];
        a.GeneralStrength = 0.25f;

        tree.SetSelection(a);
        Key(tree, SDL_Keycode.C);
        tree.SetSelection(root);
        Key(tree, SDL_Keycode.V);
        // Pasting with the root selected adds the copy as its third child.
        Biome copy = root[2];
        Assert.NotSame(a, copy);
        // The biomes are compared as serialized, leaving out BiomeIndex.
        Assert.Equal(Settings(a), Settings(copy));

        // Dropped on the middle of B's row: under B.
        WC.Update();
        Drag(tree, a, TitleAt(tree, b, 0.5f));
        Assert.Equal([b, copy], root);
        Assert.Same(a, Assert.Single(b));

        tree.SetSelection(a);
        tree.RemoveSelected(true);
        Assert.Empty(b);
        // After B's only child is removed, the selection moves to B.
        Assert.Same(b, tree.SelectedNode.Item);
        Assert.Null(tree.FindTreeViewElement(x => x == a));
    }

    /// <summary>
    /// The biome as the program serializes it, without the index that each generation numbers anew.
    /// </summary>
    private static string Settings(Biome biome)
    {
        var json = Newtonsoft.Json.Linq.JObject.Parse(biome.SerializeWc());
        json.Remove(nameof(Biome.BiomeIndex));
        return json.ToString();
    }

    [Fact]
    public void ABiomeExportedToAFileIsDroppedBackEqual()
    {
        var tree = NewProjectTree();
        Biome root = WC.Properties.BiomeSettings.RootBiome;
        AddBiome(tree);
        Biome biome = root[0];
        biome.Name = "Dunes";
        biome.Cluster = 0.5f;
        biome.Color = SkiaSharp.SKColors.Orange;
        string path = Path.Combine(session.UserFolder, "Dunes." + BiomeSettings.BiomesExtension);

        // The biome panel's export button, before its import button, saves the selected biome to
        // the file chosen in its dialog.
        tree.SetSelection(biome);
        Control import = WC.UIManager.Canvases[0].GetRoot(UILayer.Default).FindControl(c => c.Text == WorldCreator3.Properties.Strings.Word_Import_Verb);
        // The export button is the sibling just before the import button.
        Control export = import.Parent[import.Parent.IndexOf(import) - 1];
        using (Tests.Tools.Ui.AnswerFileDialogs(path))
            Raise(export, nameof(Control.OnClick), export, InputEvent.MousePress(export.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None));
        Assert.True(WC.Properties.IsPackage(path));

        // Dropping the file on the middle of the root's row adds the biome as the root's last
        // child.
        tree.Drop(TitleAt(tree, root, 0.5f), new DropEvent(path));
        Assert.Equal(2, root.Count);
        Biome imported = root[1];
        Assert.NotSame(biome, imported);
        Assert.Equal(Settings(biome), Settings(imported));
    }

    private static void Drag(TreeView<Biome> tree, Biome biome, Vector2 to)
    {
        tree.SetSelection(biome);
        Vector2 from = TitleAt(tree, biome, 0.5f);
        // Start, move and end make up one drag; the Update after them applies the move.
        Raise(tree, nameof(Control.OnDragStart), tree, InputEvent.MousePress(from, MouseButton.Left, SDL_Keymod.None));
        Raise(tree, nameof(Control.OnDragging), tree, InputEvent.MouseMoved(to, to - from));
        Raise(tree, nameof(Control.OnDragEnd), tree, InputEvent.MouseUp(to, MouseButton.Left, SDL_Keymod.None));
        WC.Update();
    }

    [Fact]
    public void ARowsUpperThirdDropsBeforeItItsLowerThirdAfterItAndUndoPutsTheBiomeBack()
    {
        var tree = NewProjectTree();
        Biome root = WC.Properties.BiomeSettings.RootBiome;
        for (int i = 0; i < 3; i++)
            AddBiome(tree);
        WC.Update();
        Biome a = root[0], b = root[1], c = root[2];

        // Down within the same parent: after C, counted once A has left its place.
        Drag(tree, a, TitleAt(tree, c, 0.9f));
        Assert.Equal([b, c, a], root);
        // Up: before B.
        Drag(tree, c, TitleAt(tree, b, 0.1f));
        Assert.Equal([c, b, a], root);

        // Undo returns true when it reverts an action; the two drags are reverted in reverse
        // order.
        Assert.True(ActionManager.Get.Undo());
        Assert.Equal([b, c, a], root);
        Assert.True(ActionManager.Get.Undo());
        Assert.Equal([a, b, c], root);
    }
}
