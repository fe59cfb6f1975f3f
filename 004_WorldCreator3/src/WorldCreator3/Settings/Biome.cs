/*
 * Biome settings form a tree: each Biome is an EventList of child Biomes and holds its own base
 * shape, seeds, sub-biome distribution values, filter and texture property lists, and the
 * generators that render its weights. After JSON loading, AfterDeserialization must run on the
 * root before generation, because it restores parent links, fills defaults and rebuilds
 * distribution resources on the renderer's main command list. The traversal helpers walk the tree
 * in two orders. Forward puts a node before its children, and reverse puts children before their
 * node. The "Active" variants skip disabled biomes together with their whole subtree. Dispose and
 * DeleteChildren release resources recursively down the tree.
 */
using App.Dropdowns;
using Controls.Base;
using Controls.Presets;
using Controls.Ranges;
using Controls.Sections;
using Newtonsoft.Json;
using SettingsControls;
using SkiaSharp;
using SortableList;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Tuning;
using Veldrid;
using WeightMapRendering;
using WorldCreator3.Core.Types;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Biomes;
using WorldCreator3.Generating.Filter.Base;
using WorldCreator3.Properties;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.ChildControls;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI;
using WorldCreator3.Util;

namespace WorldCreator3.Settings
{
    /// <summary>
    /// Each node is both a settings object shown in the UI and a tree-view item whose direct
    /// children are the list's elements.
    /// </summary>
    public class Biome : EventList<Biome>, IBiomeNode, UI.Controls.ITreeViewItem<Biome>
    {
        public const string PackedBiomeExtension = "wcbiome";
        public string Name { get; set; } = "";
        public bool Enabled { get; set; } = true;

        public DistributionSettings Distribution { get; } = new();

        [SortableList("Operation", PropertyChangedType.BiomeDistributionChanged | PropertyChangedType.BiomeDistributionSettingsChanged, true)]
        public BaseShapeOperation Operation { get; set; } = new();

        [MemberNameControl("InheritFilters", PropertyChangedType.BiomeDistributionChanged | PropertyChangedType.BiomeDistributionSettingsChanged)]
        public bool InheritFilters { get; set; } = true;

        [Layout("BaseShape", LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, 0, 0, "container", 0, 16, 0, 8, 8, Order = 2)]
        [Category("Base Shape", "MenuCategory", true, order: 1)]
        [UISkipInside]
        [CustomControl("", typeof(CustomControls), nameof(CustomControls.Create), dynamic: true)]
        public BaseShapeFilter BaseShape { get; set; } = null!;

        [SeparatorControl("Seed", PropertyChangedType.BaseShapeChanged)]
        [Layout("Seed", LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, 0, 0, "container", 0, 0, 0, 8, 8, Order = 2)]
        [Category("Base Noise", "MenuCategory", true, order: 1)]
        public uint Seed { get; set; } = RandomNumberGenerator.GetUInt32();

        public RangeF Cutoff { get; set; } = new RangeF(0f, 1f);

        [RangeSliderControl(0f, 1f, false, "GeneralStrength", PropertyChangedType.BaseShapeChanged)]
        public float GeneralStrength { get; set; } = 1f;

        [RangeSliderControl(-2f, 2f, false, "OffsetX", PropertyChangedType.BaseShapeChanged)]
        public float OffsetX { get; set; }

        [RangeSliderControl(-2f, 2f, false, "OffsetZ", PropertyChangedType.BaseShapeChanged)]
        public float OffsetZ { get; set; }

        [ToggleControl("LevelStep", PropertyChangedType.BaseShapeChanged)]
        public List<float> LevelStep { get; set; } = [];

        [Layout("BiomeSeed", LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, 0, 0, "container", 0, 0, 0, 0, 8, Order = 2)]
        [Category("Sub Biomes", "MenuCategory", true, order: 1)]
        [SeparatorControl("BiomeSeed", PropertyChangedType.BiomeDistributionChanged)]
        public uint BiomeSeed { get; set; } = 0;

        [RangeSliderControl(0f, 1f, false, "Cluster", PropertyChangedType.BiomeDistributionChanged)]
        public float Cluster { get; set; } = 0.01f;

        [RangeSliderControl(0f, 1f, false, "GridScale", PropertyChangedType.BiomeDistributionChanged)]
        public float GridScale { get; set; } = 0.3f;

        [RangeSliderControl(0f, 1f, false, "NoiseStrength", PropertyChangedType.BiomeDistributionChanged)]
        public float NoiseStrength { get; set; } = 0.75f;

        [RangeSliderControl(0f, 1f, false, "NoiseScale", PropertyChangedType.BiomeDistributionChanged)]
        public float NoiseScale { get; set; } = 0.3f;

        [RangeSliderControl(0f, 100f, false, "SubBiomesPercentage", PropertyChangedType.BiomeDistributionChanged)]
        public float SubBiomesPercentage { get; set; } = 0.3f;

        public List<FilterProperties> Filters { get; } = [];
        public List<TextureProperties> TextureProperties { get; } = [];

        public CustomBaseShape CustomBaseShape { get; set; } = new();
        public MapInfo? Map { get; set; } = new();
        public GradientAsset? Gradient { get; set; }

        /// <summary>
        /// Only MarkDirty writes this flag.
        /// </summary>
        private bool dirty = false;
        private BiomeGenerator biomeGenerator = new();
        /// <summary>
        /// Owned GPU resources; WeightTexture exposes the pipeline's output and Dispose releases
        /// both generators.
        /// </summary>
        private WeightMapGenerator biomePipeline = new();

        [ChildControl("Color", PropertyChangedType.BiomeDistributionSettingsChanged, false)]
        public SKColor Color { get; set; } = SKColors.White;

        /// <summary>
        /// Render output, not settings, so it is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public Texture WeightTexture => biomePipeline.WeightTexture;

        [IgnoreDataMember]
        public BiomeGenerator BiomeGenerator => biomeGenerator;

        /// <summary>
        /// One instance of every BaseShapeFilter subtype, made with its parameterless constructor,
        /// per Biome. The Style dropdown switches BaseShape among these same instances, so a shape
        /// picked again within a session keeps the values it had. Index 0 is the default used on
        /// load and in the dropdown.
        /// </summary>
        private List<BaseShapeFilter> baseShapeFilters = 
            [.. AssemblyHelper.GetSubTypesInAssembly<BaseShapeFilter>().Select(type => (BaseShapeFilter)Activator.CreateInstance(type)!)];

        public void MarkDirty() => dirty = true;

        public int GetStartStep() => BaseShape.StartLevel;

        /// <summary>
        /// Enabled direct children get consecutive numbers first, then each enabled child numbers
        /// its own subtree. Example: index 0, enabled children A and B, and A has child A1, gives
        /// A=1, B=2, A1=3. The calling node gets no number here, and disabled children and their
        /// subtrees are skipped.
        /// </summary>
        public void UpdateIndices(ref int index)
        {
            foreach (Biome biome in this)
                if (biome.Enabled)
                    biome.BiomeIndex = ++index;
            foreach (Biome biome in this)
                if (biome.Enabled)
                    biome.UpdateIndices(ref index);
        }

        /// <summary>
        /// Must run once on the root after loading; children are handled by the recursive call.
        /// </summary>
        public void AfterDeserialization()
        {
            Map!.Initialize(this); // is always there for serialization purpose
            // A missing base shape falls back to the first discovered filter instance.
            BaseShape ??= baseShapeFilters[0];
            while (LevelStep.Count < 15) LevelStep.Add(100);
            foreach (Biome biome in this)
            {
                // Parent is set before the child's own AfterDeserialization runs.
                biome.Parent = this;
                biome.AfterDeserialization();
            }
            CommandList cl = WorldCreator.Renderer.MainCommandList;
            for (int i = 0; i < Filters.Count; i++)
            {
                FilterProperties filter = Filters[i];
                // A filter entry whose Filter did not load is dropped and logged. The i-- makes
                // the loop revisit the same index, which now holds the next element after the
                // removal.
                if (filter.Settings.Filter == null)
                {
                    Filters.Remove(filter);
                    Logger.Log($"Settings.Filter was null", LogType.Error);
                    i--;
                    continue;
                }
                filter.Settings.Filter.Initialize();
                // The distribution order is updated before Deserialization uploads the
                // distribution resources with the command list.
                filter.Distribution.RootDistribution.UpdateOrder();
                filter.Distribution.RootDistribution.Deserialization(cl);
            }

            foreach (TextureProperties filter in TextureProperties)
            {
                filter.Distribution.RootDistribution.UpdateOrder();
                filter.Distribution.RootDistribution.Deserialization(cl);
                filter.Settings.GradientInfo?.Load(cl);
            }
            Gradient?.Load(cl);
            CustomBaseShape.Update(cl, false);
        }

        public void GenerateBiomeDistribution(CommandList cl, Biome? parent = null)
        {
            // This node's distribution is generated before its children's, so each child is
            // produced after its parent.
            biomeGenerator.GenerateDistribution(cl, this);
            foreach (Biome biome in this)
                biome.GenerateBiomeDistribution(cl, biome);
        }

        /// <summary>
        /// A texture entry is active only when both its settings and its root distribution are
        /// enabled. reverse walks by index from the last entry to the first.
        /// </summary>
        public IEnumerable<TextureProperties> GetActiveTextureProperties(bool reverse = false)
        {
            if (reverse)
            {
                for (int i = TextureProperties.Count - 1; i >= 0; i--)
                {
                    TextureProperties item = TextureProperties[i];
                    if (item.Settings.Enabled && item.Distribution.RootDistribution.Enabled)
                        yield return item;
                }
            }
            else
            {
                foreach (TextureProperties item in TextureProperties)
                    if (item.Settings.Enabled && item.Distribution.RootDistribution.Enabled)
                        yield return item;
            }
        }

        /// <summary>
        /// Unlike textures, a filter entry needs only Settings.Enabled.
        /// </summary>
        public IEnumerable<FilterProperties> GetActiveFilterProperties(bool reverse = false)
        {
            if (reverse)
            {
                for (int i = Filters.Count - 1; i >= 0; i--)
                {
                    FilterProperties item = Filters[i];
                    if (item.Settings.Enabled)
                        yield return item;
                }
            }
            else
            {
                foreach (FilterProperties item in Filters)
                    if (item.Settings.Enabled)
                        yield return item;
            }
        }

        /// <summary>
        /// Flattens, in list order, the active properties of every active filter's root
        /// distribution. Only this biome's filters are included, not its children's.
        /// </summary>
        public IEnumerable<DistributionProperty> GetActiveFilterDistributions(bool reverse = false)
        {
            foreach (FilterProperties filter in GetActiveFilterProperties(reverse))
                foreach (DistributionProperty distribution in filter.Distribution.RootDistribution.GetActiveProperties(false, true))
                    yield return distribution;
        }

        public IEnumerable<DistributionProperty> GetActiveTextureDistributions(bool reverse = false)
        {
            foreach (TextureProperties texture in GetActiveTextureProperties(reverse))
                foreach (DistributionProperty distribution in texture.Distribution.RootDistribution.GetActiveProperties(false, true))
                    yield return distribution;
        }

        public static class CustomControls
        {
            /// <summary>
            /// Builds the Base Shape section. A Style dropdown is bound to biome.BaseShape through
            /// getter and setter delegates, and its options are the biome's baseShapeFilters. The
            /// dropdown's default is the first entry.
            /// </summary>
            public static void Create(Control container)
            {
                Control styleContainer = container.AddGet<Control>(BaseControl.CreateControl(Strings.Property_Style, false, true, container.GetFirstDataFunction(true)));
                DropdownControl cb = styleContainer.AddGet(new DropdownControl());
                // The biome is taken from the container's first data function, the same object the
                // Style row is bound to.
                Biome biome = (Biome)container.GetFirstDataFunction(true)?.GetObject()!;
                Control propContainer = container.AddGet(new Control { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Vertical });

                cb.DataObjectFunc = new UIDataInfoDelegates(
                    v => biome.BaseShape = (v as BaseShapeFilter)!,
                    () => biome.baseShapeFilters,
                    () => (object)biome.BaseShape,
                    biome.baseShapeFilters[0],
                    PropertyChangedType.BaseShapeChanged);
                // Each change in the dropdown rebuilds the property panel for the newly chosen
                // shape type.
                cb.OnValueChanged += v => RefreshUI();

                // The first call fills the panel before any change has happened.
                RefreshUI();
                void RefreshUI()
                {
                    // Old controls are deleted first, so controls from the previous shape type do
                    // not remain.
                    propContainer.ClearAndDelete();
                    BaseShapeFilter filter = (cb.DataObjectFunc.GetSetData() as BaseShapeFilter)!;

                    // The controls are built for the selected filter's runtime type but bound
                    // through the BaseShape property. Edits therefore go to whichever instance is
                    // currently assigned, and they raise BaseShapeChanged.
                    UIBuilder.BuildUI(propContainer, filter.GetType(), null, new UIPropertyInfo(()=>biome, typeof(Biome).GetProperty("BaseShape")!, PropertyChangedType.BaseShapeChanged), skipInside: true);
                }
            }
        }

        [Category(null, "BiomeSettingsContainer", removable: true, order: 0)]
        public class BiomeDistributionSettings
        {
            /// <summary>
            /// Share of this biome, on a 0 to 100 scale and 100 by default.
            /// </summary>
            [RangeSliderControl(0f, 100f, false, "Percentage", PropertyChangedType.BiomeDistributionChanged)]
            public float Percentage { get; set; } = 100;

            /// <summary>
            /// Blend band within 0 to 1, narrow by default: 0.5 to 0.51.
            /// </summary>
            [RangeControl(0f, 1f, "BlendRange", PropertyChangedType.BiomeDistributionChanged | PropertyChangedType.BiomeDistributionSettingsChanged, false)]
            public RangeF BlendRange { get; set; } = new RangeF(0.5f, 0.51f);
        }

        public BiomeDistributionSettings BiomeDistribution { get; } = new();
        public int BiomeIndex { get; private set; }

        /// <summary>
        /// Forward yields this node first and then the enabled children's subtrees in pre-order.
        /// Reverse yields the children last to first, each subtree children-first, and this node
        /// last. With includeChildren false, only direct enabled children are yielded, plus this
        /// node. Example: root with enabled A (child A1) and B gives root, A, A1, B forward, and B,
        /// A1, A, root in reverse.
        /// </summary>
        public IEnumerable<Biome> GetActiveBiomes(bool reverse = false, bool includeChildren = true)
        {
            if (reverse)
            {
                for (int i = Count - 1; i >= 0; i--)
                {
                    Biome item = this[i];
                    if (item.Enabled)
                    {
                        if (includeChildren)
                            foreach (Biome child in item.GetActiveBiomes(true))
                                yield return child;
                        else
                            yield return item;
                    }
                }
                yield return this;
            }
            else
            {
                yield return this;
                foreach (Biome item in this)
                {
                    if (item.Enabled)
                    {
                        if (includeChildren)
                            foreach (Biome child in item.GetActiveBiomes(false))
                                yield return child;
                        else
                            yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Counts enabled descendants, not this node, and a disabled child hides its whole subtree.
        /// Example: enabled A with one enabled child, plus disabled B with two children, gives 2.
        /// </summary>
        public int GetActiveBiomeCount()
        {
            int count = 0;
            foreach (Biome biome in this)
                if (biome.Enabled)
                    count += 1 + biome.GetActiveBiomeCount();
            return count;
        }

        /// <summary>
        /// Same orders as GetActiveBiomes, but Enabled is ignored, so every node is yielded.
        /// </summary>
        public IEnumerable<Biome> GetBiomes(bool reverse = false, bool includeChildren = true)
        {
            if (reverse)
            {
                for (int i = Count - 1; i >= 0; i--)
                {
                    Biome item = this[i];
                    if (includeChildren)
                        foreach (Biome child in item.GetBiomes(true))
                            yield return child;
                    else
                        yield return item;
                }
                yield return this;
            }
            else
            {
                yield return this;
                foreach (Biome item in this)
                    if (includeChildren)
                        foreach (Biome child in item.GetBiomes(false))
                            yield return child;
                    else
                        yield return item;
            }
        }

        /// <summary>
        /// Compares settings by reference across this node and all descendants in pre-order, and
        /// returns the first owner found. It returns null when no list holds that settings object.
        /// </summary>
        public Biome? GetBiomeFromTextureSettings(TextureSettings s)
        {
            foreach (Biome biome in GetBiomes())
            {
                foreach (TextureProperties texture in biome.TextureProperties)
                    if (texture.Settings == s)
                        return biome;
            }
            return null;
        }

        /// <summary>
        /// Returns the node whose direct child is b, searching depth-first. It returns null when b
        /// is this node itself or is not in the tree.
        /// </summary>
        public Biome? GetParent(Biome b)
        {
            foreach (Biome biome in this)
            {
                if (biome == b)
                    return this;
                Biome? parent = biome.GetParent(b);
                if (parent != null) return parent;
            }
            return null;
        }

        /// <summary>
        /// Looks only at this biome's active textures. A texture counts when it uses the satellite
        /// image directly or through an active SatelliteImageDistribution.
        /// </summary>
        public bool IsSatelliteColorMapUsed()
        {
            foreach (TextureProperties texture in GetActiveTextureProperties())
            {
                if (texture.Settings.UseSatelliteImage)
                    return true;
                foreach (DistributionProperty distribution in texture.Distribution.RootDistribution.GetActiveProperties(false, true))
                {
                    if (distribution is SatelliteImageDistribution)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as IsSatelliteColorMapUsed, widened to the distributions of active filters.
        /// Child biomes are not checked.
        /// </summary>
        public bool IsSatelliteMapUsed()
        {
            foreach (TextureProperties texture in GetActiveTextureProperties())
            {
                if (texture.Settings.UseSatelliteImage)
                    return true;
                foreach (DistributionProperty distribution in texture.Distribution.RootDistribution.GetActiveProperties(false, true))
                {
                    if (distribution is SatelliteImageDistribution)
                        return true;
                }
            }

            foreach (FilterProperties filter in GetActiveFilterProperties())
            {
                foreach (DistributionProperty distribution in filter.Distribution.RootDistribution.GetActiveProperties(false, true))
                {
                    if (distribution is SatelliteImageDistribution)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds every texture entry of this biome, enabled or not, and does not descend into
        /// children.
        /// </summary>
        public void Load(CommandList cl)
        {
            foreach (TextureProperties texture in TextureProperties)
                texture.Rebuild(cl);
        }

        /// <summary>
        /// Clears texture entries of this node only; children are not unloaded here.
        /// </summary>
        public override void Unload()
        {
            foreach (TextureProperties texture in TextureProperties)
                texture.Clear();
        }

        /// <summary>
        /// Each child is disposed, including its own subtree, before the list is emptied, so
        /// removed children do not keep their resources.
        /// </summary>
        public void DeleteChildren()
        {
            foreach (Biome biome in this)
                biome.Dispose();
            Clear();
        }

        /// <summary>
        /// Releases this node's filters, textures and generators, then recursively every child, and
        /// finally the custom base shape and map. The child list itself is not cleared here.
        /// </summary>
        public override void Dispose()
        {
            foreach (FilterProperties item in Filters)
                item.Dispose();
            foreach (TextureProperties item in TextureProperties)
                item.Dispose();
            biomeGenerator.Dispose();
            biomePipeline.Dispose();
            foreach (Biome biome in this)
                biome.Dispose();
            CustomBaseShape.Dispose();
            Map?.Dispose();
        }
    }
}
