/*
 * Editor panel for a tree of distribution rules, with a preset bar on top, a rules tree in the
 * middle and a settings area below that is rebuilt for whichever rule or effect is selected. The
 * root is never stored here; it is read and replaced through the getRoot and setRoot delegates, so
 * every method sees the current root. When the preset list changes, the root is recorded in
 * _distributionBeforePreset. Chosen presets are previewed by swapping the root, and closing the
 * popup either restores that snapshot or records an undoable swap. Rule additions and flagged
 * selections go through ActionManager, and edits are reported through WorldCreator.Change using
 * ChangedType.
 */
namespace DistributionEditor;

using Discovery;
using PresetEditing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util;
using WorldCreator3.Util.Platform;
using R16 = WorldCreator3.Assets.Textures.R16;

internal sealed class DistributionControl : Control
{
    /// <summary>
    /// Accessors for a root owned elsewhere. UpdateControlsUI tolerates a null delegate and a null
    /// root, but most other methods call _getRoot() directly.
    /// </summary>
    private Func<DistributionProperty> _getRoot;
    private Action<DistributionProperty> _setRoot;
    private TreeView<DistributionProperty> _tree;

    private Control _rulesTitle;
    private Control _settingsContainer;
    /// <summary>
    /// Root as it was when the preset list last changed. It is compared by reference with the
    /// current root to tell whether a preset preview has replaced it.
    /// </summary>
    private DistributionProperty _distributionBeforePreset;

    /// <summary>
    /// Key of the custom property that may supply a PropertyChangedType for this control.
    /// </summary>
    private static string ChangedTypeKey => Strings2.StringLookup.Decode2(340186202 ^ 340183448);

    /// <summary>
    /// The as cast yields null when the stored value is missing or of another type, which lets
    /// AddRule skip its change notification.
    /// </summary>
    private PropertyChangedType? CustomChangedType => GetCustomProperty(ChangedTypeKey, true) as PropertyChangedType?;

    /// <summary>
    /// Falls back to Nothing, so tree elements, built settings UIs and OnChanged always get a
    /// value.
    /// </summary>
    private PropertyChangedType ChangedType => CustomChangedType ?? PropertyChangedType.Nothing;

    public DistributionProperty GetRoot => _getRoot();

    /// <summary>
    /// Children are added in order (preset bar, rules container with title and tree, then settings
    /// section), and that order fixes the vertical layout. Handlers are wired last, and the tree
    /// receives get/set selection callbacks under custom property keys for effect-list states
    /// inside it.
    /// </summary>
    public DistributionControl(Func<DistributionProperty> getRoot, Action<DistributionProperty> setRoot)
    {
        _getRoot = getRoot;
        _setRoot = setRoot;

        HorizontalLayoutMode = LayoutMode.Fill;
        VerticalLayoutMode = LayoutMode.Shrink;
        LayoutDirection = LayoutDirection.Vertical;
        VerticalScroll = true;
        ClipContent = true;

        PresetSelectorBar presetBar = this.AddGet(new PresetSelectorBar(SavePreset) { Margin = new Margin(0f, 8f) });
        // The preset bar only reads the distribution preset list; the setter and the third
        // delegate are null.
        presetBar.DataObjectFunc = new UIDataInfoDelegates((Action<object>)null, () => WorldCreator.User.PresetManager.DistributionPresets, null, PropertyChangedType.Nothing);
        presetBar.PresetsChanged += OnPresetsChanged;
        presetBar.PresetChosen += OnPresetChosen;
        presetBar.PresetPopupClosed += OnPresetPopupClosed;
        presetBar.HorizontalLayoutMode = LayoutMode.Fill;
        // Fill-width spacer placed before the export button inside the bar.
        presetBar.AddGet(new Control { HorizontalLayoutMode = LayoutMode.Fill });
        Control exportButton = presetBar.AddGet(new Control
        {
            StyleName = Strings2.StringLookup.Decode2(892611700 ^ 892613016),
            LayoutMode = LayoutMode.Content,
            Text = Strings.Button_ExportDistributionMap
        });
        exportButton.OnClick += ExportDistributionMap;

        Control rulesContainer = WorldCreatorUI.AddContainer(this);
        _rulesTitle = WorldCreatorUI.AddTitleWithButton(rulesContainer, Strings.MenuCategory_Rules, Strings.Button_DistributionRules_Add);
        _tree = rulesContainer.AddGet(new TreeView<DistributionProperty>
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            Name = Strings2.StringLookup.Decode2(1754985621 ^ 1754983069),
            Margin = new Margin(0f, 6f, 0f, 0f),
            VerticalScroll = false
        });

        Control settingsSection = WorldCreatorUI.AddContainer(this).AddGet(new Control
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical
        });
        WorldCreatorUI.AddTitle(settingsSection, Strings.MenuCategory_Settings, false, false);
        _settingsContainer = settingsSection.AddGet(new Control
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical
        });

        _tree.OnKeyInput += OnTreeKeyInput;
        _tree.OnHierarchyChanged += OnChanged;
        _rulesTitle.OnMouseDown += OnAddRuleClicked;
        _tree.OnSelected += OnTreeSelected;
        _tree.SetCustomProperty(Strings2.StringLookup.Decode2(-250232721 ^ -250225087), new DistributionEffectListState.GetDistributionSelectionCallback(GetSelectedEffect));
        _tree.SetCustomProperty(Strings2.StringLookup.Decode2(542809861 ^ 542802295), new DistributionEffectListState.SetDistributionSelectionCallback(SetSelectedEffect));
    }

    /// <summary>
    /// Rebuilds the tree from the current root with change notifications switched off, so filling
    /// the tree is not reported as an edit. The earlier ChangesEnabled value is restored afterwards
    /// rather than forced to true.
    /// </summary>
    public override void UpdateControlsUI()
    {
        bool changesEnabled = WorldCreator.ChangesEnabled;
        WorldCreator.ChangesEnabled = false;

        DistributionProperty root = _getRoot?.Invoke();
        if (root == null)
            _tree.ClearAndDelete();
        else
            _tree.Set(new TreeViewElementDistribution(root, ChangedType), true, false);

        WorldCreator.ChangesEnabled = changesEnabled;
    }

    /// <summary>
    /// Focuses this control, then reports the change with the configured ChangedType.
    /// </summary>
    private void OnChanged()
    {
        Focus();
        WorldCreator.Change(ChangedType);
    }

    /// <summary>
    /// Writes the serialized root to the path chosen in the preset bar. A null root or a null
    /// serialization result logs an error and writes nothing.
    /// </summary>
    private void SavePreset(string path)
    {
        DistributionProperty root = _getRoot();
        string text = root == null ? null : Helper.SerializeWc<DistributionProperty>(root);

        if (text == null)
            Logger.Log(Strings2.StringLookup.Decode2(-1912673964 ^ -1912630692), LogType.Error);
        else
            File.WriteAllText(path, text);
    }

    /// <summary>
    /// Exports the root's heatmap as a grayscale PNG the size of the final height map. It returns
    /// early while generation runs or if the save dialog is cancelled.
    /// </summary>
    private void ExportDistributionMap(Control control, InputEvent input)
    {
        if (WorldCreator.IsGenerating)
            return;

        var filters = new FileDialog.Filter[]
        {
            new FileDialog.Filter(Strings2.StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399866659), new string[] { Strings2.StringLookup.Decode2(291012805 ^ 291020919) }),
            new FileDialog.Filter(Strings2.StringLookup.Decode2(41666353 + 462381357 ^ 503993134), new string[] { Strings2.StringLookup.Decode2(738205686 ^ 738213700) })
        };

        if (!FileDialog.SaveFile(ref WorldCreator.User.DistributionSaveFolder, Strings2.StringLookup.Decode2(-339469274 - 1123048658 ^ -1462582248), out (string, int) result, filters))
            return;

        // Staging usage lets the GPU result be mapped and read on the CPU; the using declaration
        // disposes the texture at method end.
        using var texture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(
            WorldCreator.Generator.FinalHeightMap.Width,
            WorldCreator.Generator.FinalHeightMap.Height,
            1, 1, 1,
            PixelFormat.R32_Float,
            TextureUsage.Staging,
            TextureType.Texture2D));

        DistributionProperty root = _getRoot();
        WorldCreator.Generator.GenerateHeatmap(root, texture);

        // The mapped R32 floats are laid out row-major, so pixel (x, y) sits at y * width + x.
        MappedResourceView<float> view = WorldCreator.Renderer.Graphics.Map<float>(texture, MapMode.Read);
        var image = new Image<R16>((int)texture.Width, (int)texture.Height);
        int width = (int)texture.Width;

        for (int y = 0; y < texture.Height; y++)
        {
            Span<R16> row = image.Frames[0].PixelBuffer.DangerousGetRowSpan(y);
            // Each float is scaled to 16 bits and truncated by the cast: 0.5 gives 32767 and 1.0
            // gives 65535.
            for (int x = 0; x < width; x++)
                row[x].Value = (ushort)(view[y * width + x] * 65535f);
        }

        // The second dialog result picks the bit depth: 1 gives an 8-bit PNG, and any other value
        // gives 16-bit.
        image.SaveAsPng(result.Item1, new PngEncoder
        {
            BitDepth = result.Item2 == 1 ? PngBitDepth.Bit8 : PngBitDepth.Bit16,
            TransparentColorMode = PngTransparentColorMode.Preserve,
            ColorType = PngColorType.Grayscale,
            CompressionLevel = PngCompressionLevel.DefaultCompression
        });
    }

    /// <summary>
    /// Delete removes the selected node only when one exists, then returns focus to this control.
    /// </summary>
    private void OnTreeKeyInput(Control control, InputEvent input)
    {
        if (input.Key == SDL_Keycode.Delete && _tree.SelectedNode != null)
        {
            _tree.RemoveSelected(true);
            Focus();
        }
    }

    /// <summary>
    /// Instantiates the rule type picked in the add-rule popup, initializes it, and inserts it as
    /// an undoable action.
    /// </summary>
    private void AddRule(object selected)
    {
        var newRule = (DistributionProperty)Activator.CreateInstance(((DistributionState.DistributionObj)selected).DistributionType);
        newRule.Initialize();

        TreeViewElement<DistributionProperty> selectedNode = _tree.SelectedNode;
        // If the selected node's item hides its children, the rule goes to that node's parent
        // instead. With no selection, or a parent that is not a typed element, it goes under the
        // tree root.
        if (selectedNode != null && !selectedNode.Item.ChildrenVisible)
            selectedNode = selectedNode.Parent as TreeViewElement<DistributionProperty>;

        DistributionProperty parent = (selectedNode ?? _tree.Root).Item;

        // The do step adds this exact instance and selects it; the undo step removes it and
        // reselects the node captured as parent. Both notify only when a custom ChangedType is
        // set, unlike OnChanged, which reports Nothing by default.
        ActionManager.Get.Do(Strings2.StringLookup.Decode2(-339469274 - 1123048658 ^ -1462582060),
            () =>
            {
                parent.Add(newRule);
                _tree.SetSelection(newRule, true);
                _tree.Focus();
                if (CustomChangedType is PropertyChangedType changedType)
                    WorldCreator.Change(changedType);
            },
            () =>
            {
                parent.Remove(newRule);
                _tree.SetSelection(selectedNode, true, false);
                _tree.Focus();
                if (CustomChangedType is PropertyChangedType changedType)
                    WorldCreator.Change(changedType);
            },
            false, null);
    }

    /// <summary>
    /// Callback handed to the tree's effect lists. It returns the root's current selection, which
    /// may be a rule or an effect.
    /// </summary>
    private object GetSelectedEffect() => _getRoot().Selected;

    /// <summary>
    /// Takes a snapshot of the root as the baseline that later previews are compared against and
    /// restored from.
    /// </summary>
    private void OnPresetsChanged()
    {
        _distributionBeforePreset = _getRoot();
        _tree.Focus();
    }

    /// <summary>
    /// A current root that differs from the snapshot is an earlier preview. It is unloaded and
    /// disposed, and generation is aborted, before the next preset replaces it.
    /// </summary>
    private void OnPresetChosen(object preset)
    {
        DistributionProperty current = _getRoot();
        if (!ReferenceEquals(current, _distributionBeforePreset))
        {
            current.Unload();
            current.Dispose();
            WorldCreator.AbortGenerator(false);
        }

        // Any choice that is not a preset file restores the snapshot root.
        if (preset is not PresetFileText presetFile)
        {
            if (!ReferenceEquals(current, _distributionBeforePreset))
            {
                current.Unload();
                current.Dispose();
                WorldCreator.AbortGenerator(false);
            }
            _setRoot(_distributionBeforePreset);
            OnChanged();
            _tree.Focus();
            return;
        }

        if (!presetFile.IsLoaded)
            presetFile.Load();

        // Tries the text as full DistributionSettings first, then as a bare DistributionProperty
        // wrapped in new settings. If both fail, an error is logged and the root stays unchanged.
        DistributionSettings settings = Helper.DeserializeWc<DistributionSettings>(presetFile.TextData);
        if (settings == null)
        {
            DistributionProperty root = Helper.DeserializeWc<DistributionProperty>(presetFile.TextData);
            if (root == null)
            {
                Logger.Log(Strings2.StringLookup.Decode2(1943450824 << 2 ^ -816076668), LogType.Error);
                return;
            }
            settings = new DistributionSettings { RootDistribution = root };
        }

        // Loading needs a command list, so loading the settings and swapping the root are deferred
        // to the graphics queue. The tree is focused now, before that work runs.
        WorldCreator.DeferGraphicsAction(cl =>
        {
            settings.Load(cl);
            _setRoot(settings.RootDistribution);
            OnChanged();
        });
        _tree.Focus();
    }

    /// <summary>
    /// Closing without a selection disposes any previewed root and restores the snapshot. Closing
    /// with a different root records the swap as an undoable action whose steps swap roots on the
    /// graphics queue. The final callback disposes the previous root when done is true and the
    /// previewed root otherwise.
    /// </summary>
    private void OnPresetPopupClosed(bool selected)
    {
        DistributionProperty current = _getRoot();

        if (!selected)
        {
            if (!ReferenceEquals(current, _distributionBeforePreset))
            {
                current.Unload();
                current.Dispose();
                _setRoot(_distributionBeforePreset);
                OnChanged();
            }
            return;
        }

        // Selecting the snapshot itself leaves nothing to record.
        if (ReferenceEquals(current, _distributionBeforePreset))
            return;

        DistributionProperty previous = _distributionBeforePreset;
        ActionManager.Get.Do(Strings2.StringLookup.Decode2(197116309 ^ 197048943),
            () => WorldCreator.DeferGraphicsAction(cl => SwapRoot(current, previous, cl)),
            () => WorldCreator.DeferGraphicsAction(cl => SwapRoot(previous, current, cl)),
            false,
            done =>
            {
                if (done)
                {
                    previous.Unload();
                    previous.Dispose();
                }
                else
                {
                    current.Unload();
                    current.Dispose();
                }
            });
    }

    /// <summary>
    /// The root is set before loading so getRoot readers see the new one. The unloaded root is not
    /// disposed here, since undo or redo may swap it back; disposal happens in the action's final
    /// callback.
    /// </summary>
    private void SwapRoot(DistributionProperty toLoad, DistributionProperty toUnload, CommandList cl)
    {
        _setRoot(toLoad);
        toLoad.Load(cl);
        toUnload.Unload();
        _tree.Set(new TreeViewElementDistribution(toLoad, ChangedType), false, false);
        OnChanged();
    }

    /// <summary>
    /// Offers every type derived from DistributionProperty, except those assignable to
    /// DistributionEffect, as rule choices. The popup opens at the rules title's bottom-left
    /// corner, and a pick calls AddRule.
    /// </summary>
    private void OnAddRuleClicked(Control control, InputEvent input)
    {
        var popup = new PopupList();
        var ruleTypes = new List<object>();

        foreach (Type type in TypeExtensions.GetDerivedTypes(typeof(DistributionProperty)))
        {
            if (!typeof(DistributionEffect).IsAssignableFrom(type))
                ruleTypes.Add(new DistributionState.DistributionObj { DistributionType = type });
        }

        popup.SetValues(ruleTypes, null, true);
        popup.OnSelected += AddRule;
        popup.Margin = new Margin(_rulesTitle.GlobalBounds.Left, _rulesTitle.GlobalBounds.Bottom, 0f, 0f);
        _rulesTitle.Canvas.ShowPopup(popup, _rulesTitle);
    }

    /// <summary>
    /// The tuple holds the previous node, the new node and a flag. When the flag is set, the change
    /// is recorded with Add, whose undo shows the previous node with the first two items swapped.
    /// The selection is then shown directly in either case.
    /// </summary>
    private void OnTreeSelected((TreeViewElement<DistributionProperty>, TreeViewElement<DistributionProperty>, bool) selection)
    {
        if (selection.Item3)
        {
            ActionManager.Get.Add(Strings2.StringLookup.Decode2(-2091515158 ^ -2091417914),
                () => ShowSelection(selection.Item2?.Item, selection),
                () => ShowSelection(selection.Item1?.Item, (selection.Item2, selection.Item1, selection.Item3)),
                null);
        }
        ShowSelection(selection.Item2?.Item, selection);
    }

    /// <summary>
    /// Clears the settings area and syncs both the tree selection and root.Selected. With no
    /// property, nothing is built. Otherwise the property's settings UI is built with change
    /// notification off, then the node and every effect list in the tree are refreshed.
    /// </summary>
    private void ShowSelection(DistributionProperty property, (TreeViewElement<DistributionProperty>, TreeViewElement<DistributionProperty>, bool) selection)
    {
        DistributionProperty root = _getRoot();
        if (root == null)
            return;

        _settingsContainer.ClearAndDelete();
        _tree.SetSelection(property, false);
        // Uses the new node's item, so a null new node clears the root's selection.
        root.Selected = selection.Item2?.Item;

        if (property == null)
            return;

        bool changesEnabled = WorldCreator.ChangesEnabled;
        WorldCreator.ChangesEnabled = false;

        UIBuilder.BuildUI(_settingsContainer, property.GetType(), null, new UIPropertyInfo(() => property, (System.Reflection.PropertyInfo)null, (ControlAttribute)null), ChangedType, true);
        selection.Item2.UpdateControlsUI();
        _tree.ForAll(_ => true, UpdateEffectLists);

        WorldCreator.ChangesEnabled = changesEnabled;
    }

    /// <summary>
    /// Finds the first control under the element whose state is a DistributionEffectListState and
    /// refreshes each of its children. Elements without one are skipped.
    /// </summary>
    private static void UpdateEffectLists(TreeViewElement<DistributionProperty> element)
    {
        Control effectList = element.FindControl(c => c.State is DistributionEffectListState, true, false);
        if (effectList == null)
            return;

        foreach (Control child in effectList)
            child.UpdateControlsUI();
    }

    /// <summary>
    /// Called from an effect list. It makes the effect the root's selection, clears the tree's rule
    /// selection and builds the effect's settings UI; a null effect only clears the settings area.
    /// </summary>
    private void SetSelectedEffect(object effect)
    {
        _getRoot().Selected = effect;
        _settingsContainer.ClearAndDelete();

        if (effect == null)
            return;

        _tree.SetSelection((DistributionProperty)null, false);
        UIBuilder.BuildUI(_settingsContainer, effect.GetType(), null, new UIPropertyInfo(() => effect, (System.Reflection.PropertyInfo)null, (ControlAttribute)null), ChangedType, true);
    }
}
