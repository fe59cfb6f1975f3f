using Veldrid;
using WorldCreator3.UI.Controls;

namespace WorldCreator3.UI;

/// <summary>
/// A control as the item of a TreeView (the layout editor's tree): its children are the child
/// items and its name is the title. A control holds nothing to load.
/// </summary>
public partial class Control : ITreeViewItem<Control>
{
    bool ITreeViewItem<Control>.ChildrenVisible => true;

    void ITreeViewItem<Control>.Load(CommandList cl)
    {
    }

    void ITreeViewItem<Control>.Unload()
    {
    }

    public override string ToString() => Name ?? GetType().Name;
}
