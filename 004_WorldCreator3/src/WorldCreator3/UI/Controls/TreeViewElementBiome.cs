using WorldCreator3.Settings;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// A node of the biome tree: its title row holds the "Biome" template, whose biome state gives the
/// row the biome's name and its buttons.
/// </summary>
public class TreeViewElementBiome : TreeViewElement<Biome>
{
    public TreeViewElementBiome(Biome biome) : base(biome)
    {
        DataObjectFunc = new UIPropertyInfo(() => Item);
        Title.Add(new Control { TemplateControl = "Biome" });
    }

    protected override TreeViewElement<Biome> CreateElement(Biome item) => new TreeViewElementBiome(item);

    /// <summary>
    /// The template's title label shows the name, so the row itself shows none.
    /// </summary>
    protected override string GetTitle() => null;
}
