using WorldCreator3.Settings;
using WorldCreator3.UI.Controls.State;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// A node of a distribution rule tree: titled with the rule's kind, with the list of the rule's
/// effects under the title. The effect lists report their edits as the given change type.
/// </summary>
public class TreeViewElementDistribution : TreeViewElement<DistributionProperty>
{
    private readonly PropertyChangedType changedType;

    public TreeViewElementDistribution(DistributionProperty property, PropertyChangedType changedType) : base(property)
    {
        this.changedType = changedType;
        DataObjectFunc = new UIPropertyInfo(() => Item);
        SetCustomProperty("DistributionProperty", changedType);
        Title.LayoutDirection = LayoutDirection.Vertical;
        Title.Add(new Control { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink, State = new DistributionEffectListState() });
    }

    protected override TreeViewElement<DistributionProperty> CreateElement(DistributionProperty item) => new TreeViewElementDistribution(item, changedType);

    protected override string GetTitle() => Item == null ? null : new DistributionState.DistributionObj { DistributionType = Item.GetType() }.ToString();
}
