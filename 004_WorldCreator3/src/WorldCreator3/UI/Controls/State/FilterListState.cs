/*
 * Manages the list of filters of the selected biome and the popup used to add them. Refresh
 * collects every enabled IFilter type into the popup, and UpdateUI rebuilds the list controls
 * whenever the biome's filter sequence changes. Add, duplicate, remove, move and select run
 * through ActionManager so they can be undone, and each raises FilterChanged. With live preview
 * on, opening the popup puts a disabled placeholder filter into the biome. Hovering a type swaps
 * that type into the placeholder and regenerates, and closing the popup takes the placeholder out
 * again.
 */
using System.Reflection;
using Annotations;
using Discovery;
using WorldCreator3.Generating;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;

namespace WorldCreator3.UI.Controls.State;

[Label("filterlist")]
public class FilterListState : ModifyListState
{
    /// <summary>
    /// Popup listing the addable filter types; its events drive the preview and the add.
    /// </summary>
    private FilterPopupList elements;
    /// <summary>
    /// Biome that received the preview placeholder, captured when the popup opens so the
    /// placeholder is removed from the same list.
    /// </summary>
    private Biome tempBiome;
    private FilterProperties tempProps;
    private bool livePreview;

    /// <summary>
    /// Filters as last rendered; UpdateUI compares against it to skip rebuilding when nothing
    /// changed.
    /// </summary>
    private readonly List<FilterProperties> lastList;
    /// <summary>
    /// Set when a type was picked from the popup, so the close handler knows whether to raise a
    /// change.
    /// </summary>
    private bool selected;

    public FilterListState()
    {
        elements = new FilterPopupList();
        tempProps = new FilterProperties();
        lastList = new List<FilterProperties>();
        selected = false;
        elements.OnSelected += SetSelection;
        elements.OnHoverEnter += HoverEnter;
        elements.OnHoverLeave += HoverLeave;
        elements.OnRemoved += PopupClosed;
    }

    /// <summary>
    /// With live preview, the placeholder is taken out and disposed on close. A change is raised
    /// here only if nothing was picked, so the terrain regenerates without the preview.
    /// </summary>
    private void PopupClosed(Control obj)
    {
        if (livePreview)
        {
            WorldCreator.AbortGenerator(false);
            tempBiome.Filters.Remove(tempProps);
            tempProps.Dispose();
            tempProps = null;
            UpdateUI();
            if (!selected)
                WorldCreator.Change(PropertyChangedType.FilterChanged);
            selected = false;
        }
        else
        {
            if (selected)
                WorldCreator.Change(PropertyChangedType.FilterChanged);
            WorldCreator.UIManager.UpdateUI();
        }
    }

    /// <summary>
    /// Turns the preview off without removing the placeholder, so the next hover can reuse it.
    /// </summary>
    private void HoverLeave()
    {
        if (!livePreview) return;
        WorldCreator.AbortGenerator(false);
        tempProps.Settings.Enabled = false;
        WorldCreator.Change(PropertyChangedType.FilterChanged);
    }

    private void HoverEnter(object obj)
    {
        if (!livePreview) return;
        WorldCreator.AbortGenerator(false);
        // Each hover replaces the previous preview filter, so the old instance is disposed first.
        tempProps.Settings.Filter?.Dispose();
        var type = (Type)obj;
        var t = Discovery.TypeExtensions.GetAttribute<FilterAttribute>(type);
        // The close handler removes the placeholder, so it is added back here if it is missing.
        if (!tempBiome.Filters.Contains(tempProps))
            tempBiome.Filters.Add(tempProps);
        tempProps.Settings.Filter = (IFilter)Activator.CreateInstance(type);
        tempProps.Settings.Filter.Initialize();
        tempProps.Settings.Enabled = true;
        WorldCreator.Change(PropertyChangedType.FilterChanged);
    }

    /// <summary>
    /// Orders the filter types by category, then by their shown name.
    /// </summary>
    private static int Sort(Type a, Type b)
    {
        // Types without a FilterAttribute are treated as category 0.
        int category = (a.GetCustomAttribute<FilterAttribute>()?.Category ?? 0).CompareTo(b.GetCustomAttribute<FilterAttribute>()?.Category ?? 0);
        return category != 0 ? category : string.Compare(Localization.Get(a.Name.Replace("Filter", "")), Localization.Get(b.Name.Replace("Filter", "")), StringComparison.CurrentCulture);
    }

    public override void Refresh()
    {
        base.Refresh();

        // Determine all possible IFilter implementations
        var all = new List<Type>();
        IEnumerable<Type> types = Discovery.TypeExtensions.GetAllImplementations(typeof(IFilter));
        foreach (Type type in types)
        {
            var attr = type.GetCustomAttribute<FilterAttribute>();
            // Types marked Disable are left out of the popup; types with no attribute are still
            // listed.
            if (attr is { Disable: true })
                continue;
            all.Add(type);
        }

        all.Sort(Sort);

        // The shown name is the localized type name with "Filter" removed, the same key UpdateUI
        // uses.
        elements.SetValues(all, o => Localization.Get(((Type)o).Name.Replace("Filter", "")));
        // Rebuilds the list whenever another biome is selected; Release removes this handler.
        WorldCreator.Properties.BiomeSettings.OnBiomeSelected += BiomeSelected;
    }

    private void BiomeSelected(Biome obj)
    {
        UpdateUI();
    }

    public override void Release()
    {
        base.Release();
        WorldCreator.Properties.BiomeSettings.OnBiomeSelected -= BiomeSelected;
    }

    protected override void Duplicate(Control c)
    {
        var props = c.GetFirstDataFunction(true).GetData() as FilterProperties;
        var list = WorldCreator.Properties.BiomeSettings.SelectedBiome?.Filters;
        // The copy goes right after the original, or at the original's index when the list is
        // inverted. With no selected biome the index is null and nothing happens.
        var index = list?.IndexOf(props) + (Invert ? 0 : 1);
        if (index != null && props != null)
        {
            var newProps = Helper.WcDuplicate(props);
            newProps.Settings.Filter.Initialize();
            ActionManager.Get.Do("duplicate",
                () =>
                {
                    // Appends when the index is one past the end, for example a copy of the last
                    // of three filters goes to index 3.
                    if (index == list.Count)
                        list.Add(newProps);
                    else
                        list.Insert(index.Value, newProps);
                    WorldCreator.Change(PropertyChangedType.FilterChanged);
                },
                () =>
                {
                    list.Remove(newProps);
                    WorldCreator.Change(PropertyChangedType.FilterChanged);
                }, false, wasDone =>
                {
                    // A copy whose add did not stay applied is disposed when the action is
                    // dropped.
                    if (!wasDone)
                        newProps.Dispose();
                });
        }
    }

    protected override void Remove(Control c, bool recordAction)
    {
        var list = WorldCreator.Properties.BiomeSettings.SelectedBiome.Filters;
        var props = c.GetFirstDataFunction(true).GetData() as FilterProperties;
        // Index recorded before removal so undo puts the filter back at the same position.
        var index = list.IndexOf(props);
        if (!recordAction)
        {
            list.Remove(props);
            WorldCreator.Change(PropertyChangedType.FilterChanged);
        }
        else
        {
            ActionManager.Get.Do("remove", () =>
            {
                list.Remove(props);
                WorldCreator.Change(PropertyChangedType.FilterChanged);
            }, () =>
            {
                if (list.Count == index)
                    list.Add(props);
                else
                    list.Insert(index, props);
                WorldCreator.Change(PropertyChangedType.FilterChanged);
            }, false);
        }
    }

    public override void UpdateUI()
    {
        Biome biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        if (biome?.Filters == null)
        {
            lastList.Clear();
            container?.ClearAndDelete();
        }
        else if (!lastList.SequenceEqual(biome.Filters))
        {
            // Reached only when the filter sequence differs, for example after a reorder or an
            // add; all controls are then recreated.
            lastList.Clear();
            lastList.AddRange(biome.Filters);

            //Remove old elements
            container?.ClearAndDelete();

            if (container != null)
                //Add new elements
                foreach (FilterProperties props in biome.Filters)
                {
                    var con = container.AddGet(new Control());

                    con.TemplateControl = itemTemplate;
                    // Each control's data is its FilterProperties, which Duplicate, Remove,
                    // OnControlMoved and Select read back.
                    con.DataObjectFunc =
                        new UIPropertyInfo(() => props, null,
                            null);

                    var text = Localization.Get(props.Settings.Filter.GetType().Name.Replace("Filter", ""));

                    var attr = Discovery.TypeExtensions.GetAttribute<FilterAttribute>(props.Settings.Filter.GetType());
                    // Text becomes "category - name" when the filter type has a FilterAttribute,
                    // otherwise just the name.
                    var cat = attr == null ? "" : Localization.Get("filter.group." + attr.Category) + " - ";

                    con.SetCustomProperty("text", cat + text);

                    con.IgnoreInTemplate = true;
                    con.DelayDragging = true;

                    AddElement(con);
                }
        }
    }

    /// <summary>
    /// Intentionally empty: the list has no value of its own to write back.
    /// </summary>
    public override void UpdateData(bool recordAction)
    {
    }

    private void SetSelection(object o)
    {
        // A generation already running is marked changed before being aborted.
        if (WorldCreator.IsGeneratingTerrain)
            WorldCreator.Change(PropertyChangedType.FilterChanged);
        WorldCreator.AbortGenerator(false);
        Biome selected = WorldCreator.Properties.BiomeSettings.SelectedBiome;

        if (selected == null) return;
        FilterProperties props = new FilterProperties();
        props.Settings.Filter = (IFilter)Activator.CreateInstance((Type)o);
        props.Settings.Filter.Initialize();
        // Changes are switched off while the filter is added directly, so the add does not raise a
        // change by itself.
        WorldCreator.ChangesEnabled = false;
        selected.Filters.Add(props);
        WorldCreator.ChangesEnabled = true;
        UpdateUI();

        // The add and the selection below share one group, so a single undo reverts both.
        ActionManager.Get.OpenGroup("add");
        ActionManager.Get.Add("add",
            () =>
            {
                selected.Filters.Add(props);
                WorldCreator.Change(PropertyChangedType.FilterChanged);
                UpdateUI();
            }, () =>
            {
                selected.Filters.Remove(props);
                WorldCreator.Change(PropertyChangedType.FilterChanged);
                UpdateUI();
            }, wasDone =>
            {
                if (!wasDone)
                    props.Dispose();
            });
        
        // The new filter is the last control, or the first when the list is inverted.
        Select(container[Invert ? 0 : ^1], new InputEvent(), true);
        ActionManager.Get.CloseGroup();
        this.selected = true;
    }

    protected override void OnControlMoved(Control c, int insertIndex)
    {
        Biome selected = WorldCreator.Properties.BiomeSettings.SelectedBiome;

        if (selected == null) return;
        var props = c.GetFirstDataFunction(true).GetData() as FilterProperties;
        var from = selected.Filters.IndexOf(props);
        // The insert index counts the slot before removal. Removing at from shifts later items
        // left, so for from=1 and insertIndex=4 the filter lands at 3.
        if (insertIndex > from)
            insertIndex--;

        ActionManager.Get.Do("change index", () =>
        {
            selected.Filters.RemoveAt(from);
            if (insertIndex == selected.Filters.Count)
                selected.Filters.Add(props);
            else
                selected.Filters.Insert(insertIndex, props);
            WorldCreator.Change(PropertyChangedType.FilterChanged);
        }, () =>
        {
            // Undo removes the filter from its new position and restores it at from.
            selected.Filters.RemoveAt(insertIndex);
            if (from == selected.Filters.Count)
                selected.Filters.Add(props);
            else
                selected.Filters.Insert(from, props);
            WorldCreator.Change(PropertyChangedType.FilterChanged);
        }, false);
    }

    protected override void Select(Control c, InputEvent e, bool recordAction)
    {
        FilterProperties selected = WorldCreator.Properties.BiomeSettings.SelectedFilter;
        // A null control gives a null filter, which clears the selection.
        FilterProperties newSelected = c?.GetFirstDataFunction(true).GetObject() as FilterProperties;
        if (!recordAction)
        {
            WorldCreator.Properties.BiomeSettings.SelectedFilter = newSelected;
        }
        else
            ActionManager.Get.Do("select",
                () =>
                {
                    WorldCreator.Properties.BiomeSettings.SelectedFilter = newSelected;
                    container.UpdateControlsUI();
                },
                () =>
                {
                    WorldCreator.Properties.BiomeSettings.SelectedFilter = selected;
                    container.UpdateControlsUI();
                }, false);
    }


    protected override void Add(Control c, InputEvent e, bool recordAction)
    {
        // Places the popup just below the add button.
        elements.Margin = new Margin(addButton.GlobalBounds.Left, addButton.GlobalBounds.Bottom, 0f, 0f);
        elements.ClearText();
        control.Canvas?.ShowPopup(elements, addButton);
        elements.Focus();

        tempBiome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        // Live preview needs both the user setting and a selected biome; the placeholder starts
        // disabled, so the terrain is unchanged until a type is hovered.
        livePreview = WorldCreator.User.FilterLivePreview && tempBiome != null;
        if (livePreview)
        {
            tempProps = new FilterProperties();
            tempProps.Settings.Enabled = false;
            tempBiome.Filters.Add(tempProps);
            WorldCreator.AbortGenerator(false);
        }
    }
}
