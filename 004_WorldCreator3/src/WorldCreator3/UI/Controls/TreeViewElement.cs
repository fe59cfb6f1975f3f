using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// One node of a TreeView: a title row for its item followed by the elements of the item's
/// children, which are its direct child controls, indented. Initialize builds the children and
/// follows the item's additions and removals (each reported to the TreeView as a hierarchy
/// change); an item whose children are not visible gets none. Collapsing disables the child
/// elements.
/// </summary>
public abstract class TreeViewElement<T> : Control where T : class, ITreeViewItem<T>
{
    private const float Indent = 12;
    private const string TitleStyle = "Item";

    private readonly Control title;
    private bool expanded = true, following;

    public T Item { get; }
    public bool IsExpanded => expanded;

    /// <summary>
    /// Style of the title row while the node is selected; null shows the normal style.
    /// </summary>
    public string SelectionStyle
    {
        get => title.StyleName == TitleStyle ? null : title.StyleName;
        set => title.StyleName = value ?? TitleStyle;
    }

    public RectF TitleBounds => title.GlobalBounds;

    /// <summary>
    /// The area below the title, where the child elements are laid out.
    /// </summary>
    public RectF ChildrenBounds => new(GlobalBounds.Left + Indent, TitleBounds.Bottom, GlobalBounds.Width - Indent, GlobalBounds.Bottom - TitleBounds.Bottom);

    public int TreeViewElementCount => Count - 1;

    protected TreeViewElement(T item)
    {
        Item = item;
        HorizontalLayoutMode = LayoutMode.Fill;
        VerticalLayoutMode = LayoutMode.Shrink;
        LayoutDirection = LayoutDirection.Vertical;
        title = AddGet(new Control
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Content,
            LayoutDirection = LayoutDirection.Horizontal,
            StyleName = TitleStyle
        });
    }

    /// <summary>
    /// The element that shows a child item.
    /// </summary>
    protected abstract TreeViewElement<T> CreateElement(T item);

    protected abstract string GetTitle();

    /// <summary>
    /// The title row, for subclasses that show more than the text.
    /// </summary>
    protected Control Title => title;

    protected override void UpdateUI() => title.Text = GetTitle();

    public TreeViewElement<T> GetTreeViewElement(int index) => (TreeViewElement<T>)this[index + 1];

    public int IndexOfTreeViewElement(TreeViewElement<T> element) => IndexOf(element) - 1;

    public void Initialize()
    {
        Unload();
        for (int i = Count - 1; i > 0; i--)
            this[i].RemoveAndDelete();
        if (Item == null) return;
        if (Item.ChildrenVisible)
            foreach (T child in Item)
                AddElement(child, Count);
        Item.OnChildAdd += ChildAdded;
        Item.OnChildRemove += ChildRemoved;
        following = true;
        UpdateUI();
    }

    /// <summary>
    /// Follows the item again and loads it.
    /// </summary>
    public void Load(CommandList cl)
    {
        Initialize();
        Item?.Load(cl);
    }

    /// <summary>
    /// Stops following the item and its children; the item itself is left as it is.
    /// </summary>
    public void Unload()
    {
        for (int i = 1; i < Count; i++)
            (this[i] as TreeViewElement<T>)?.Unload();
        if (!following) return;
        following = false;
        Item.OnChildAdd -= ChildAdded;
        Item.OnChildRemove -= ChildRemoved;
    }

    /// <summary>
    /// Stops following the item and disposes it.
    /// </summary>
    public void Destroy()
    {
        Unload();
        Item?.Dispose();
    }

    private void AddElement(T child, int index)
    {
        TreeViewElement<T> element = CreateElement(child);
        element.Margin = new Margin(Indent, 0, 0, 0);
        element.Enabled = expanded;
        Insert(index, element);
        element.Initialize();
    }

    private void ChildAdded(T child, int index)
    {
        if (!Item.ChildrenVisible) return;
        AddElement(child, index + 1);
        FindParent<TreeView<T>>()?.HierarchyChanged();
    }

    private void ChildRemoved(T child, int index)
    {
        for (int i = 1; i < Count; i++)
        {
            if (this[i] is not TreeViewElement<T> element || element.Item != child) continue;
            element.Unload();
            element.RemoveAndDelete();
            break;
        }
        FindParent<TreeView<T>>()?.HierarchyChanged();
    }

    public void Expand(bool recursive, bool recordAction) => SetExpanded(true, recursive, recordAction);

    public void Collapse(bool recursive, bool recordAction) => SetExpanded(false, recursive, recordAction);

    private void SetExpanded(bool value, bool recursive, bool recordAction)
    {
        bool last = expanded;
        ActionManager.Get.Do(value ? "TreeViewExpand" : "TreeViewCollapse", () => Apply(value, recursive), () => Apply(last, recursive), !recordAction);
    }

    private void Apply(bool value, bool recursive)
    {
        expanded = value;
        for (int i = 1; i < Count; i++)
        {
            this[i].Enabled = value;
            if (recursive) (this[i] as TreeViewElement<T>)?.Apply(value, true);
        }
    }

    /// <summary>
    /// This element or the first descendant (depth first) whose item matches.
    /// </summary>
    public TreeViewElement<T> FindTreeViewElement(Predicate<T> predicate)
        => FindControl<TreeViewElement<T>>(e => predicate(e.Item), true, true);

    public void ForAll(Predicate<T> predicate, Action<TreeViewElement<T>> action)
    {
        foreach (Control c in GetChildren(true, true))
            if (c is TreeViewElement<T> e && predicate(e.Item))
                action(e);
    }

    /// <summary>
    /// The element above this one in the shown tree: the last descendant of the previous sibling,
    /// or the parent element when this is the first child.
    /// </summary>
    public TreeViewElement<T> GetPreviousInHierarchy()
    {
        TreeViewElement<T> parent = Parent as TreeViewElement<T>;
        if (parent == null) return null;
        int index = parent.IndexOfTreeViewElement(this);
        if (index < 1) return parent;
        TreeViewElement<T> previous = parent.GetTreeViewElement(index - 1);
        while (previous.TreeViewElementCount > 0 && previous.IsExpanded)
            previous = previous.GetTreeViewElement(previous.TreeViewElementCount - 1);
        return previous;
    }
}
