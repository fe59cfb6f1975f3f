using System.Numerics;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using Xunit;

namespace Tests.UI;

public class ControlTests
{
    private static Control Root(float width, float height, LayoutDirection direction) => new()
    {
        LayoutMode = LayoutMode.Absolute,
        AbsoluteSize = new Vector2(width, height),
        LayoutDirection = direction
    };

    private static Control Box(float width, float height) => new() { LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(width, height) };

    [Fact]
    public void FillChildrenShareTheSpaceLeftByAbsoluteAndContentSiblingsByWeight()
    {
        var root = Root(300, 100, LayoutDirection.Horizontal);
        var absolute = root.AddGet(Box(50, 20));
        var content = root.AddGet(new Control { LayoutMode = LayoutMode.Content });
        // The child gives the Content parent its 30 px width, but it ignores picking, so picks
        // over it return the parent.
        content.Add(new Control { LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(30, 10), IgnorePicking = true });
        var fill = root.AddGet(new Control());
        // This weighs three times the plain Fill sibling, which gives the 1:3 split checked below.
        var wideFill = root.AddGet(new Control { HorizontalFillPercentage = 300 });
        root.UpdateLayout(false);

        // 300 - 50 - 30 leaves 220, shared 1:3 by the Fill children: 55 and 165.
        Assert.Same(absolute, root.Pick(new Vector2(49, 5)));
        Assert.Same(content, root.Pick(new Vector2(50, 5)));
        Assert.Same(content, root.Pick(new Vector2(79, 5)));
        // The Fill child fills the full 100 px height, from x 80 to 135.
        Assert.Same(fill, root.Pick(new Vector2(80, 99)));
        Assert.Same(fill, root.Pick(new Vector2(134, 50)));
        Assert.Same(wideFill, root.Pick(new Vector2(135, 50)));
        Assert.Same(wideFill, root.Pick(new Vector2(299, 50)));
        // The Content child is only as tall as its 10 px child, so y 50 below it falls through to
        // the root.
        Assert.Same(root, root.Pick(new Vector2(60, 50)));
    }

    [Fact]
    public void MarginsAndPaddingOffsetTheChildren()
    {
        var root = Root(200, 200, LayoutDirection.Vertical);
        root.Padding = new Margin(10);
        var first = root.AddGet(Box(50, 50));
        first.Margin = new Margin(5, 7, 0, 4);
        var second = root.AddGet(Box(50, 50));
        second.Margin = new Margin(0, 3, 0, 0);
        var centred = root.AddGet(new Control { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 20, VerticalLayoutMode = LayoutMode.Fill, HorizontalAlignment = 0 });
        root.UpdateLayout(false);

        // 10 px of padding plus the first box's 5 px left margin put its left edge at x 15.
        Assert.Same(root, root.Pick(new Vector2(14, 30)));
        // 10 px of padding plus the 7 px top margin put its top edge at y 17.
        Assert.Same(first, root.Pick(new Vector2(15, 17)));
        // These are the box's last pixels: 15 + 50 - 1 and 17 + 50 - 1.
        Assert.Same(first, root.Pick(new Vector2(64, 66)));
        Assert.Same(root, root.Pick(new Vector2(65, 30)));
        // 17 + 50 + 4 (bottom margin) + 3 (top margin of the next).
        Assert.Same(root, root.Pick(new Vector2(20, 73)));
        // The second box has no left margin, so it starts at the padding, x 10.
        Assert.Same(second, root.Pick(new Vector2(10, 74)));
        // The Fill child takes the 190 - 124 - 10 left; centred in the 180 wide inner area.
        Assert.Same(centred, root.Pick(new Vector2(100, 189)));
        // The centred child spans x 90 to 110, so x 89 is the root's.
        Assert.Same(root, root.Pick(new Vector2(89, 189)));
    }

    [Fact]
    public void ClippedAndScrolledChildrenArePickedOnlyWhereVisible()
    {
        var root = Root(100, 200, LayoutDirection.None);
        var list = root.AddGet(new Control
        {
            LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(100, 100), LayoutDirection = LayoutDirection.Vertical,
            ClipContent = true, VerticalScroll = true
        });
        var top = list.AddGet(Box(100, 150));
        var bottom = list.AddGet(Box(100, 150));
        // This child's 500 px add to the two 150 px boxes, which gives the 800 px of content.
        var escaping = list.AddGet(new Control { LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(100, 500), IgnoreInsideParent = true });
        root.UpdateLayout(false);

        // The top box is 150 px tall, but the list clips it at 100.
        Assert.Same(top, root.Pick(new Vector2(50, 99)));
        // Below the clipped list, the rest of the top box cannot be picked.
        Assert.Same(root, root.Pick(new Vector2(50, 120)));

        // Content 800 tall in 100: the offset stops at 700.
        list.VerticalScrollOffset = 1000;
        root.UpdateLayout(false);
        Assert.Equal(700, list.VerticalScrollOffset);

        list.VerticalScrollOffset = 200;
        root.UpdateLayout(false);
        // At offset 200 the bottom box spans y -50 to 100, so y 10 falls inside it.
        Assert.Same(bottom, root.Pick(new Vector2(50, 10)));
        // Only a child with IgnoreInsideParent is found below the list, where it reaches.
        Assert.Same(escaping, root.Pick(new Vector2(50, 150)));
    }

    [Fact]
    public void PickPassesThroughIgnorePickingAndHiddenControls()
    {
        var root = Root(100, 100, LayoutDirection.None);
        // Because the root ignores picking, a pick that finds no child returns null rather than
        // the root.
        root.IgnorePicking = true;
        var below = root.AddGet(new Control());
        var above = root.AddGet(new Control { IgnorePicking = true });
        var inner = above.AddGet(Box(10, 10));
        root.UpdateLayout(false);

        // A control that ignores picking still lets its own children be picked.
        Assert.Same(inner, root.Pick(new Vector2(5, 5)));
        Assert.Same(below, root.Pick(new Vector2(50, 50)));
        // With true, controls that ignore picking are found too, and the later sibling is found
        // first.
        Assert.Same(above, root.Pick(new Vector2(50, 50), true));
        // The predicate limits the result to the controls it accepts.
        Assert.Same(root, root.Pick(new Vector2(50, 50), true, c => c == root));

        below.Visible = false;
        // With the hidden child gone and the root ignoring picking, nothing is left to find.
        Assert.Null(root.Pick(new Vector2(50, 50)));
        above.Enabled = false;
        // Disabling a control also removes its children from picking.
        Assert.Null(root.Pick(new Vector2(5, 5)));
    }

    [Fact]
    public void ClickRaisesOnClickOnThePressedAndReleasedChildAndItsParentsOnly()
    {
        var root = Root(100, 50, LayoutDirection.Horizontal);
        var left = root.AddGet(new Control());
        var right = root.AddGet(new Control());
        root.UpdateLayout(false);
        var clicks = new List<Control>();
        foreach (Control c in new[] { root, left, right })
            c.OnClick += (sender, e) => clicks.Add(sender);

        void Click(Vector2 down, Vector2 up)
        {
            root.InputEvent(InputEvent.MousePress(down, MouseButton.Left, SDL_Keymod.None), true);
            root.InputEvent(InputEvent.MouseUp(up, MouseButton.Left, SDL_Keymod.None), true);
        }

        Click(new Vector2(10, 10), new Vector2(20, 10));
        // Both points lie in the left half, x 0 to 50, so the left child is clicked and then its
        // parent.
        Assert.Equal(new[] { left, root }, clicks);
        // Pressed on one child and released on its sibling: only their common parent is clicked.
        clicks.Clear();
        // x 60 lies in the right child, which spans 50 to 100.
        Click(new Vector2(10, 10), new Vector2(60, 10));
        Assert.Equal(new[] { root }, clicks);
    }

    [Fact]
    public void DropReachesTheDeepestDropEnabledControlUnderTheMouse()
    {
        var root = Root(100, 50, LayoutDirection.Horizontal);
        var target = root.AddGet(new Control { DropEnabled = true });
        var child = target.AddGet(new Control());
        var sibling = root.AddGet(new Control { DropEnabled = true });
        root.UpdateLayout(false);
        var dropped = new List<(Control, string)>();
        target.OnDropFromOS += (p, e) => dropped.Add((target, e.File));
        sibling.OnDropFromOS += (p, e) => dropped.Add((sibling, e.File));

        // The point is over child, which does not take drops, so the drop goes to its nearest
        // drop-enabled parent and never to the sibling.
        root.Drop(new Vector2(10, 10), new DropEvent("a.png"));

        Assert.Equal(new[] { (target, "a.png") }, dropped);
    }

    [Fact]
    public void FocusMovesBetweenControlsAndLeavesWithThem()
    {
        var root = Root(100, 100, LayoutDirection.Vertical);
        var left = root.AddGet(new Control());
        var a = left.AddGet(new Control());
        var right = root.AddGet(new Control());
        var b = right.AddGet(new Control());
        var log = new List<string>();
        // The root's handler runs for focus on any control below it.
        root.OnThisOrChildFocus += c => log.Add("focus " + (c == a ? "a" : "b"));
        left.OnThisOrChildFocusLost += c => log.Add("left lost");

        a.Focus();
        Assert.True(left.HasThisOrChildFocus());
        // Moving the focus out of the left subtree raises its lost event.
        b.Focus();
        Assert.False(a.HasFocus);
        Assert.False(left.HasThisOrChildFocus());
        Assert.True(b.HasFocus);

        // Removing the focused control takes the focus with it.
        right.Remove(b);
        Assert.False(b.HasFocus);
        a.Focus();
        // Disabling a parent takes the focus from a child inside it and raises the lost event
        // again.
        left.Enabled = false;
        Assert.False(a.HasFocus);
        Assert.Equal(new[] { "focus a", "left lost", "focus b", "focus a", "left lost" }, log);
    }

    [Fact]
    public void TreeOperationsKeepParentsIndicesAndEventsConsistent()
    {
        var first = new Control { Name = "first" };
        var second = new Control { Name = "second" };
        var child = first.AddGet(new Control { Name = "child" });
        var removed = new List<int>();
        first.OnChildRemove += (c, i) => removed.Add(i);

        // Inserting moves a control from its old parent; the index is clamped.
        second.Insert(5, child);
        Assert.Same(second, child.Parent);
        Assert.Equal(0, first.Count);
        // The old parent reports the index the child had there.
        Assert.Equal(new[] { 0 }, removed);
        // Remove returns false for a control that is not a child.
        Assert.False(first.Remove(child));
        // Adding a parent under its own child throws.
        Assert.Throws<ArgumentException>(() => child.Add(second));

        second.Insert(0, first);
        Assert.Equal("second/child", child.GetPath());
        // first sits at index 0 and child at index 1, so child is first's next sibling.
        Assert.Same(child, first.NextControl);
        Assert.Same(child, second.GetFromPath("second/child"));
        Assert.Null(second.GetFromPath("second/none"));

        second.SetCustomProperty("max", 5f);
        Assert.Equal(5f, child.GetCustomProperty("max"));
        // Custom properties are looked up through the parents, unless the second argument is
        // false.
        Assert.Null(child.GetCustomProperty("max", false));

        var deleted = new List<string>();
        foreach (Control c in second.Enumerate(false))
            c.OnDelete += d => deleted.Add(d.Name);
        // Added after the loop above, so it subscribes on its own.
        var grandChild = child.AddGet(new Control { Name = "grandchild" });
        grandChild.OnDelete += d => deleted.Add(d.Name);
        second.ClearAndDelete();
        Assert.Equal(0, second.Count);
        Assert.Null(child.Parent);
        // Children are deleted before their parent, and the later sibling before the earlier one.
        Assert.Equal(new[] { "grandchild", "child", "first" }, deleted);
    }
}
