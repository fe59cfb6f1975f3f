using Veldrid;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// An item that a TreeView shows: it holds children of its own type and reports their changes.
/// EventList based settings (biomes, distributions) and controls (the layout editor's tree) are
/// such items.
/// </summary>
public interface ITreeViewItem<T> : IEnumerable<T>
{
    int Count { get; }
    bool ChildrenVisible { get; }
    event Action<T, int> OnChildAdd;
    event Action<T, int> OnChildRemove;
    void Add(T item);
    void Insert(int index, T item);
    bool Remove(T item);
    int IndexOf(T item);
    void Load(CommandList cl);
    void Unload();
    void Dispose();
}
