namespace WorldCreator3.UI.Controls;

/// <summary>
/// A tree node titled with its item's text.
/// </summary>
public class TreeViewElementText<T> : TreeViewElement<T> where T : class, ITreeViewItem<T>
{
    public TreeViewElementText(T item) : base(item)
    {
    }

    protected override TreeViewElement<T> CreateElement(T item) => new TreeViewElementText<T>(item);

    protected override string GetTitle() => Item?.ToString();
}
