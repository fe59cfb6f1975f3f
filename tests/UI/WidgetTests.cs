using System.Numerics;
using App.Controls.Toggle;
using SettingsControls;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.EqualityChecks;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using Xunit;

namespace Tests.UI;

public class WidgetTests
{
    /// <summary>
    /// Each member carries a different mix of the attributes the builder reads; Plain has none, so
    /// it shows how an unmarked member is treated.
    /// </summary>
    public class Sample
    {
        [Category("General", "MenuCategory", order: 1)]
        [Layout("GeneralGroup", LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, Order = 2)]
        [MemberNameControl("Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The equality check ties Detail to Enabled being true, so with Enabled at its default
        /// false the Detail row starts disabled.
        /// </summary>
        [MemberNameControl("Detail")]
        [EqualityCheck("Enabled", true)]
        public bool Detail { get; set; }

        [UIIgnore, MemberNameControl("Hidden")]
        public bool Hidden { get; set; }

        public bool Plain { get; set; }
    }

    [Fact]
    public void BuiltPanelFollowsTheAttributesAndItsControlsWriteThroughTheDataInfo()
    {
        var sample = new Sample();
        // A fixed absolute size gives the layout real space, so the toggle gets bounds a mouse
        // press can hit.
        var panel = new Control { LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(400, 400), LayoutDirection = LayoutDirection.Vertical };
        UIBuilder.BuildUI(panel, typeof(Sample), null, new UIPropertyInfo(() => sample));

        // The category header, then its group holding the rows; ignored and plain members get none.
        Assert.Equal(new[] { "settingscontrolGeneral", "GeneralGroup" }, panel.Select(c => c.Name));
        Control group = panel[1];
        Assert.Equal(new[] { "settingscontrolEnabled", "Detail" }, group.Select(c => c.Name));
        Assert.False(group[1].Enabled);

        ToggleButton toggle = group[0].FindControl<ToggleButton>();
        // The toggle is pinned to a known size and the layout rerun before its bounds are read, so
        // the press at its centre lands on it.
        toggle.LayoutMode = LayoutMode.Absolute;
        toggle.AbsoluteSize = new Vector2(40, 20);
        panel.UpdateLayout(false);
        panel.InputEvent(InputEvent.MousePress(toggle.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None), true);
        Assert.True(sample.Enabled);

        // The write was recorded: undo puts the old value back.
        ActionManager.Get.Undo();
        Assert.False(sample.Enabled);

        // After the undo and the UI refresh that follows it, a new press is recorded from the
        // restored value, so its undo puts that value back.
        panel.UpdateControlsUI();
        panel.InputEvent(InputEvent.MousePress(toggle.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None), true);
        Assert.True(sample.Enabled);
        ActionManager.Get.Undo();
        Assert.False(sample.Enabled);
    }

    [Fact]
    public void TreeElementsFollowTheItemsAndFindTheirNeighbours()
    {
        var root = new Control { Name = "root" };
        Control a = root.AddGet(new Control { Name = "a" });
        Control a1 = a.AddGet(new Control { Name = "a1" });
        Control b = root.AddGet(new Control { Name = "b" });
        var tree = new TreeView<Control>();
        int changes = 0;
        tree.OnHierarchyChanged += () => changes++;
        tree.Set(new TreeViewElementText<Control>(root), false);

        TreeViewElement<Control> element = tree.Root;
        TreeViewElement<Control> elementA = element.GetTreeViewElement(0), elementA1 = tree.FindTreeViewElement(c => c == a1);
        TreeViewElement<Control> elementB = element.GetTreeViewElement(1);
        Assert.Equal(2, element.TreeViewElementCount);
        Assert.Same(a1, elementA1.Item);
        Assert.Same(elementA, elementA1.Parent);
        Assert.Equal(1, element.IndexOfTreeViewElement(elementB));
        // Above b comes the last shown descendant of a; above a its parent.
        Assert.Same(elementA1, elementB.GetPreviousInHierarchy());
        Assert.Same(element, elementA.GetPreviousInHierarchy());

        // The collapse is recorded as an action, so the undo below expands a and enables a1 again.
        elementA.Collapse(false, true);
        Assert.False(elementA.IsExpanded);
        Assert.False(elementA1.Enabled);
        Assert.Same(elementA, elementB.GetPreviousInHierarchy());
        ActionManager.Get.Undo();
        Assert.True(elementA.IsExpanded && elementA1.Enabled);

        Control c = root.AddGet(new Control { Name = "c" });
        root.Remove(a);
        Assert.Equal(new[] { "b", "c" }, Enumerable.Range(0, element.TreeViewElementCount).Select(i => element.GetTreeViewElement(i).Item.Name));
        Assert.Null(tree.FindTreeViewElement(x => x == a1));
        // Setting, collapsing, undoing, adding and removing together raise only two hierarchy
        // changes.
        Assert.Equal(2, changes);
    }
}
