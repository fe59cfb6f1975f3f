using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI.Actions;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class MaskTests
{
    [Fact]
    public void AMaskRuleOpensItsEditorAndClearAndFillBecomeUndoSteps()
    {
        TextureProperties layer = WC.Properties.BiomeSettings.RootBiome.TextureProperties[0];
        var editor = MaterialsPanel.AddRule(MaterialsPanel.Show(layer), typeof(MaskDistribution));
        var mask = Assert.IsType<MaskDistribution>(layer.Distribution.RootDistribution.Last());
        WC.Update();

        // Edit creates the mask at the rule's resolution and hands it to the scene's mask editor;
        // the next frame keeps a copy of it as the reference that undo replays from.
        MaterialsPanel.Click(editor.FindControl(c => c.Name == "Open"));
        Assert.Same(mask, WC.SceneView.MaskEditor.MaskDistribution);
        Assert.Equal(1024u, mask.Mask.Width);
        WC.Update();
        Assert.Equal(1024u, mask.ReferenceMask.Width);

        int steps = ActionManager.Get.UndoActions.Count();
        MaterialsPanel.Click(editor.FindControl(c => c.Text == WorldCreator3.Properties.Strings.Word_Clear));
        WC.Update();
        MaterialsPanel.Click(editor.FindControl(c => c.Text == WorldCreator3.Properties.Strings.Word_Fill_BinaryTags));
        WC.Update();
        Assert.Equal(new[] { "Mask operation", "Mask operation" }, ActionManager.Get.UndoActions.Skip(steps).Select(a => a.Name));

        // Undo replays the steps before the fill from the reference.
        ActionManager.Get.Undo();
        WC.Update();
        Assert.Equal(steps + 1, ActionManager.Get.UndoActions.Count());
    }
}
