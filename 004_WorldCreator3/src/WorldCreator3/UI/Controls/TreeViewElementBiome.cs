using WorldCreator3.Settings;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// A node of the biome tree, titled with the biome's name.
/// </summary>
public class TreeViewElementBiome : TreeViewElement<Biome>
{
    public TreeViewElementBiome(Biome biome) : base(biome)
    {
    }

    protected override TreeViewElement<Biome> CreateElement(Biome item) => new TreeViewElementBiome(item);

    protected override string GetTitle() => Item?.Name;
}
