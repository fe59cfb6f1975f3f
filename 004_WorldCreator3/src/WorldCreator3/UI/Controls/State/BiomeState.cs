/*
 * Binds one biome row in the UI to a Biome object and the edits made on it. SetControl takes the
 * biome from the control's first data function. Refresh then looks up child controls by the names
 * set through the editor properties, hooks their mouse, click and render events, and subscribes to
 * BiomeSettings.OnBiomeSelected. Clicks on the map, base shape, filter, material and biome buttons
 * record an undoable change of BiomeSettings.SelectedBiome and SelectedProperty, and
 * UpdateSelection restyles the row to match. Remove and visibility clicks record undoable edits to
 * the biome tree and tell WorldCreator what changed, while Release undoes every subscription
 * Refresh makes, so Refresh can run repeatedly.
 */
using Annotations;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Skin;
using WorldCreator3.UI.Skin.Shading;

namespace WorldCreator3.UI.Controls.State;

[LabelAttribute("biome")]
public class BiomeState : ControlState
{
    /// <summary>
    /// Read from WorldCreator.Properties on each access; the selection state and the
    /// OnBiomeSelected event live there, so every BiomeState instance sees the same selection.
    /// </summary>
    private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;

    public BiomeState()
    {
    }

    /// <summary>
    /// Each name property below follows one pattern: an unchanged value returns early, and any
    /// other value is stored and Refresh re-resolves all child controls; before a biome is bound
    /// Refresh returns at once, so names can be set in any order before SetControl.
    /// </summary>
    [UIEditorAttributeString()]
    public string MapControl
    {
        get { return mapButtonName; }
        set
        {
            if (value == mapButtonName)
                return;
            mapButtonName = value;
            Refresh();
        }
    }

    [UIEditorAttributeString()]
    public string CustomBaseShapeControl
    {
        get { return customBaseShapeButtonName; }
        set
        {
            if (value == customBaseShapeButtonName)
                return;
            customBaseShapeButtonName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string BiomeContainerControl
    {
        get { return biomeContainerName; }
        set
        {
            if (value == biomeContainerName)
                return;
            biomeContainerName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string TitleLabel
    {
        get { return titleLabelName; }
        set
        {
            if (value == titleLabelName)
                return;
            titleLabelName = value;
            Refresh();
        }
    }

    [UIEditorAttributeString()]
    public string FilterButton
    {
        get { return filterButtonName; }
        set
        {
            if (value == filterButtonName)
                return;
            filterButtonName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string MaterialButton
    {
        get { return materialButtonName; }
        set
        {
            if (value == materialButtonName)
                return;
            materialButtonName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string RemoveButton
    {
        get { return removeButtonName; }
        set
        {
            if (value == removeButtonName)
                return;
            removeButtonName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string BiomeButton
    {
        get { return biomeButtonName; }
        set
        {
            if (value == biomeButtonName)
                return;
            biomeButtonName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string VisibleButton
    {
        get { return visibleButtonName; }
        set
        {
            if (value == visibleButtonName)
                return;
            visibleButtonName = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString()]
    public string ColorControl
    {
        get { return colorControlName; }
        set
        {
            if (value == colorControlName)
                return;
            colorControlName = value;
            Refresh();
        }
    }

    #region Control overrides

    /// <summary>
    /// Rebinding to the same control is ignored. The biome comes from the first data function's
    /// GetData result, falling back to GetObject when that is not a Biome; if neither is a Biome,
    /// biome stays null and Refresh does nothing.
    /// </summary>
    public override void SetControl(Control control)
    {
        if (this.control == control) return;
        
        this.control = control;

        biome = this.control?.GetFirstDataFunction()?.GetData() as Biome;
        if (biome == null) biome = this.control?.GetFirstDataFunction()?.GetObject() as Biome;
        Refresh();
    }

    public override void Refresh()
    {
        // Without a bound biome there is nothing to show, which also means the name setters do no
        // lookups before SetControl.
        if (biome == null) return;
        // Release first detaches the handlers from the previously found controls, so the hookups
        // below never leave a handler subscribed twice; it also calls ClearAndDelete on the old
        // container.
        Release();

        // FindControl matches on exact Name; a name with no matching control leaves the field null
        // and the matching hookup below is skipped.
        biomeContainer = control?.FindControl(c => c.Name == biomeContainerName);
        titleLabel = control?.FindControl(c => c.Name == titleLabelName);
        
        mapButton = control?.FindControl(c => c.Name == mapButtonName);
        customBaseShapeButton = control?.FindControl(c => c.Name == customBaseShapeButtonName);
        filterButton = control?.FindControl(c => c.Name == filterButtonName);
        materialButton = control?.FindControl(c => c.Name == materialButtonName);
        removeButton = control?.FindControl(c => c.Name == removeButtonName);
        biomeButton = control?.FindControl(c => c.Name == biomeButtonName);
        visibleButton = control?.FindControl(c => c.Name == visibleButtonName);
        colorControl = control?.FindControl(c => c.Name == colorControlName);

        

        // Map, base shape, filter, material and biome buttons react on mouse down, remove and
        // visibility on click, and the color swatch on render.
        if (mapButton != null)
            mapButton.OnMouseDown += MapClick;

        if (customBaseShapeButton != null)
            customBaseShapeButton.OnMouseDown += CustomBaseShapeClick;

        if (filterButton != null)
            filterButton.OnMouseDown += FilterClick;

        if (materialButton != null)
            materialButton.OnMouseDown += MaterialClick;
        
        if (removeButton != null)
            removeButton.OnClick += RemoveClick;

        if (visibleButton != null)
            visibleButton.OnClick += ToggleVisibleClick;

        if (colorControl != null)
            colorControl.OnRenderControl += RenderColor;

        if (biomeButton != null)
            biomeButton.OnMouseDown += BiomeClick;

        if (titleLabel != null)
            titleLabel.Text = biome?.Name;

        // Paired with the removal in Release, so repeated Refresh calls keep one subscription per
        // instance.
        BiomeSettings.OnBiomeSelected += BiomeSelected;

        UpdateUI();
    }

    /// <summary>
    /// Only mouse button 0 changes the selection; any other button returns with no action. The
    /// other mouse handlers below use the same guard.
    /// </summary>
    private void MapClick(Control? arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != 0)
            return;
        ChangeSelection(BiomeProperty.Map);
    }

    private void CustomBaseShapeClick(Control? arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != 0)
            return;
        ChangeSelection(BiomeProperty.CustomBaseShape);
    }

    /// <summary>
    /// Fills the shape of the control style's first draw element with the biome color, antialiased;
    /// the using declaration disposes the SKPaint when the method returns.
    /// </summary>
    private void RenderColor(UIRenderInfo arg1, Control arg2)
    {
        using var p  = new SkiaSharp.SKPaint();
        p.Color = biome!.Color!;
        p.IsAntialias = true;
        arg2.Style.GetDrawElement(0)!.ShapeObject!.Render(arg1, new UIPaint()
        {
            Paint = p
        }, arg2);
    }

    private void ToggleVisibleClick(Control? arg1, InputEvent arg2)
    {        
        // Captured in a local so the recorded do and undo steps act on this biome even if the
        // field is later rebound.
        var biome2 = biome;

        // Do and undo are the same toggle because flipping Enabled twice restores it; each step
        // refreshes the UI and reports AllChanged.
        ActionManager.Get.Do("Toggle Height Visible", () =>
        {            
            biome2!.Enabled = !biome2.Enabled;
            WorldCreator.UIManager.UpdateUI();
            WorldCreator.Change(PropertyChangedType.AllChanged);
        }, () =>
        {
            biome2!.Enabled = !biome2.Enabled;
            WorldCreator.UIManager.UpdateUI();
            WorldCreator.Change(PropertyChangedType.AllChanged);
        });
    }

    private void RemoveClick(Control? arg1, InputEvent arg2)
    {
        // When GetParent finds no parent for this biome, nothing is removed.
        var parent = BiomeSettings.RootBiome!.GetParent(biome!);
        if (parent == null) return;

        var parentControl = (control!.FindParent(c => c.State is BiomeState)?.State as BiomeState) ;

        var item = parent.Find(distribution => distribution == biome);
        // The position is taken before removal so undo can put the item back where it was.
        var index = parent.IndexOf(item!);

        // The recorded action is handed to the canvas's DeferEvent instead of running inside this
        // click handler.
        control!.Canvas.DeferEvent(() => ActionManager.Get.Do("Remove Biome", () =>
        {
            parent.Remove(item);
            WorldCreator.UIManager.UpdateUI();
            WorldCreator.Change( PropertyChangedType.BiomeDistributionChanged);
        }, () =>
        {
            // If the list has shrunk, for example index 3 with only 2 items left, the item is
            // appended instead of inserted past the end.
            if (index < parent.Count)
                parent.Insert(index, item);
            else
                parent.Add(item);
            WorldCreator.UIManager.UpdateUI();
            WorldCreator.Change( PropertyChangedType.BiomeDistributionChanged);
        }));
    }
    
    
    private void BiomeClick(Control? arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != 0)
            return;
        ChangeSelection(BiomeProperty.Biome);
    }
    
    private void FoliageClick(Control? arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != 0)
            return;
        ChangeSelection(BiomeProperty.Foliage);
    }
    
    private void FilterClick(Control? arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != 0)
            return;
        ChangeSelection(BiomeProperty.Filters);
    }

    private void MaterialClick(Control? arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != 0)
            return;
        ChangeSelection(BiomeProperty.Materials);
    }

    /// <summary>
    /// The old biome and property are captured before the action is recorded, so undo restores both
    /// together; newB pins this row's biome for redo.
    /// </summary>
    private void ChangeSelection(BiomeProperty prop)
    {
        var oldP = BiomeSettings.SelectedProperty;
        var oldB = BiomeSettings.SelectedBiome;
        var newB = biome;

        ActionManager.Get.Do("Select Property", () =>
            {
                BiomeSettings.SelectedBiome = newB;
                BiomeSettings.SelectedProperty = prop;
                UpdateSelection();
            }, () =>
            {
                BiomeSettings.SelectedBiome = oldB;
                BiomeSettings.SelectedProperty = oldP;
                UpdateSelection();
            }
        );
    }

    /// <summary>
    /// Runs on every subscribed BiomeState: rows for other biomes reset their styles, and the row
    /// for the selected biome highlights its biome button.
    /// </summary>
    private void BiomeSelected(Biome? obj)
    {
        if (obj != biome)
            ClearSelection();
        else
            biomeButton!.StyleName = "highlighted";
    }

    /// <summary>
    /// A row missing its filter, material or title control skips restyling. Otherwise all six
    /// styles are reset to normal before one is highlighted, so at most one is highlighted
    /// afterwards.
    /// </summary>
    private void UpdateSelection()
    {
        if (filterButton == null || materialButton == null || titleLabel == null)
            return;
        // Another biome is selected, so this row only clears its highlights.
        if (BiomeSettings.SelectedBiome != biome)
        {
            ClearSelection();
            return;
        }
        mapButton!.StyleName = "normal";
        customBaseShapeButton!.StyleName = "normal";
        filterButton!.StyleName = "normal";
        materialButton!.StyleName = "normal";
        titleLabel!.StyleName = "normal";
        biomeButton!.StyleName = "normal";

        // BiomeProperty.Biome highlights the title label, not the biome button; a property with no
        // case here leaves all six normal.
        switch (BiomeSettings.SelectedProperty)
        {
            case BiomeProperty.Map:
                mapButton.StyleName = "highlighted";
                break;
            case BiomeProperty.CustomBaseShape:
                customBaseShapeButton.StyleName = "highlighted";
                break;
            case BiomeProperty.Filters:
                filterButton.StyleName = "highlighted";
                break;
            case BiomeProperty.Materials:
                materialButton.StyleName = "highlighted";
                break;
            case BiomeProperty.Biome:
                titleLabel!.StyleName = "highlighted";
                break;
        }
    }

    private void ClearSelection()
    {
        biomeButton!.StyleName = "normal";
        customBaseShapeButton!.StyleName = "normal";
        filterButton!.StyleName = "normal";
        materialButton!.StyleName = "normal";
        mapButton!.StyleName = "normal";
        titleLabel!.StyleName = "normal";
    }

    /// <summary>
    /// Calls ClearAndDelete on the container and drops that reference, then detaches every handler
    /// Refresh attached; the other fields keep their controls until the next Refresh replaces them.
    /// </summary>
    public override void Release()
    {
        biomeContainer?.ClearAndDelete();
        biomeContainer = null;
        if (mapButton != null)
            mapButton.OnMouseDown -= MapClick;

        if (customBaseShapeButton != null)
            customBaseShapeButton.OnMouseDown -= CustomBaseShapeClick;

        if (filterButton != null)
            filterButton.OnMouseDown -= FilterClick;

        if (materialButton != null)
            materialButton.OnMouseDown -= MaterialClick;
        
        if (removeButton != null)
            removeButton.OnClick -= RemoveClick;

        if (visibleButton != null)
            visibleButton.OnClick -= ToggleVisibleClick;

        if (colorControl != null)
            colorControl.OnRenderControl -= RenderColor;

        if (biomeButton != null)
            biomeButton.OnMouseDown -= BiomeClick;

        BiomeSettings.OnBiomeSelected -= BiomeSelected;
    }

    /// <summary>
    /// Updates only text and icon without any lookups; the icon follows Enabled, which
    /// ToggleVisibleClick flips.
    /// </summary>
    public override void UpdateUI()
    {
        if (biome == null)
            return;
        // The name follows a rename.
        if (titleLabel != null)
            titleLabel.Text = biome.Name;
        if (visibleButton != null)
            visibleButton.IconName = biome.Enabled ? "icons.visible" : "icons.invisible";
    }

    /// <summary>
    /// Nothing is written back from this row; edits go through ActionManager actions instead.
    /// </summary>
    public override void UpdateData(bool recordAction)
    {
    }
    #endregion

    #region Variables

    /// <summary>
    /// Child controls found by name in Refresh; null when no control matched.
    /// </summary>
    private Control? biomeContainer;
    private Control? titleLabel;
    
    private Control? mapButton;
    private Control? customBaseShapeButton;
    private Control? filterButton;
    private Control? materialButton;
    private Control? removeButton;
    private Control? biomeButton;
    private Control? visibleButton;
    private Control? colorControl;
    
    /// <summary>
    /// Lookup keys for Refresh, set through the editor properties above.
    /// </summary>
    private string? mapButtonName;
    private string? customBaseShapeButtonName;
    private string? filterButtonName;
    private string? materialButtonName;
    private string? removeButtonName;
    private string? biomeButtonName;
    private string? visibleButtonName;
    private string? colorControlName;
    private string? biomeContainerName;
    private string? titleLabelName;

    /// <summary>
    /// Bound in SetControl; while null, Refresh and UpdateUI do nothing.
    /// </summary>
    private Biome? biome;

    #endregion
}
