/*
 * Builds an editor panel for a tree of UI controls: a toolbar and a tree view of the edited root
 * on one side, and a properties pane on the other with one row per `UI.Control` property carrying
 * `UIEditorAttribute`. Selecting a tree node runs `Update`, which refreshes every row from the
 * selected control and sets the override toggles. A control governed by a template has each row
 * locked unless its property name is in `OverrideProperties`; locked rows are drawn darkened. Root
 * changes, override toggles and Ctrl+D duplication go through `ActionManager` with paired do/undo
 * actions so they can be reverted.
 */
using System;
using WorldCreator3.UI.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Base;
using Veldrid;
using System.Drawing;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using System.Numerics;
using SkiaSharp;

namespace WorldCreator3.UI.Editor;

public class LayoutEditor : UI.Control
{
	/// <summary>
	/// Null when the tree has no selected node; each property row reads the control to edit through
	/// this getter.
	/// </summary>
	public Control SelectedControl => Tree.SelectedNode?.Item;
	public Control SelectedRoot => Root;

	/// <summary>
	/// One refresh callback per property row, in row order; `Update` runs them all so the rows
	/// re-read the current selection.
	/// </summary>
	readonly List<Action> ValueColorizer = new();
	/// <summary>
	/// Pairs each row's override toggle with its value control, whose `Name` is the property name
	/// that `Update` looks up in `OverrideProperties`.
	/// </summary>
	readonly List<(EditorToggle, Control)> OverrideToggleSetter = new();
	Control Root;
	Control rightControl;
	UI.Controls.TreeView<Control> Tree;
	UICanvas Canvas;
    /// <summary>
    /// Kept next to `Root`, so the `SetRoot` overload without a path reuses it.
    /// </summary>
    string Path;
	Control ToolBar;
	public bool IsTemplate { get; private set; }

	public LayoutEditor(UICanvas editCanvas)
	{
		Canvas = editCanvas;
		this.HorizontalLayoutMode = UI.LayoutMode.Absolute;
		this.VerticalLayoutMode = LayoutMode.Shrink;
		this.AbsoluteSize = new Vector2(1000, 400);
		this.LayoutDirection = LayoutDirection.Vertical;
		this.Selectable = true;

		this.StyleName = this.StyleName = Strings2.StringLookup.Decode2(-232037311 ^ -232034491);

		rightControl = this.AddGet<Control>(new Control()
		{
			StyleName = Strings2.StringLookup.Decode2(-1562310250 ^ -1562312046),
			Padding = new Margin(4),
			HorizontalLayoutMode = UI.LayoutMode.Fill,
			VerticalLayoutMode = LayoutMode.Shrink,
			MinHeight = 150,
			// As tall as the skin tab's panel, so the editor window stays within the screen; the
			// tree scrolls inside.
			MaxHeight = 1000,
			ClipContent = true,
			LayoutDirection = LayoutDirection.Horizontal,
		});

		// Must run after `rightControl` exists, because every pane is added inside it.
		Initialize();
	}

	public void SetRoot(Control root, bool isTemplate, bool recordAction)
	{
		SetRoot(root, Path, isTemplate, recordAction);
    }

    public void SetRoot(Control root, string path, bool isTemplate, bool recordAction)
    {
		// Passing null or the current root does nothing and records no action.
		if(root == null || Root == root) return;
        // The previous state is captured before `Do` so the undo lambda can restore it later.
        var prevPath = Path;
        Control prevRoot = Root;
		
		Control prevSelection = SelectedControl;
		bool wasTemplate = IsTemplate;
		ActionManager.Get.Do(Strings2.StringLookup.Decode2(-541438286 >> 1 ^ -270715161), () => {
			IsTemplate = isTemplate;
			// The toolbar is disabled while a template is being edited.
			ToolBar.Enabled = !isTemplate;
			Root = root;
			Path = path;
			// The tree reports the new root as selected, so the property rows show it.
			Tree.Set(new TreeViewElementText<Control>(root), true);
			SelectControl(root, false);
		}, () => {
			IsTemplate = wasTemplate;
			Root = prevRoot;
			ToolBar.Enabled = !wasTemplate;
			Path = prevPath;
			Tree.Set(new TreeViewElementText<Control>(prevRoot), true);
			// Undo restores the selection held before the change, not just the previous root.
			SelectControl(prevSelection, false);
				
		}, !recordAction);
    }


    private void Initialize()
    {
		var editor = rightControl.AddGet<UI.Control>(new UI.Control()
        {
            HorizontalLayoutMode = UI.LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Fill,
			LayoutDirection = LayoutDirection.Vertical,
		});

		ToolBar = editor.AddGet<UI.Control>(new UI.Control()
		{
			LayoutMode = UI.LayoutMode.Shrink,
			LayoutDirection = LayoutDirection.Horizontal,			
		});

		Tree = editor.AddGet<Controls.TreeView<Control>>(new Controls.TreeView<Control>()
		{
			HorizontalLayoutMode = UI.LayoutMode.Fill,
			VerticalLayoutMode = LayoutMode.Fill,
			AbsoluteWidth = 200,
			MinHeight = 100,
		});
		Tree.OnKeyInput += Tree2_OnKeyInput;

		var tabView = rightControl.AddGet<UI.Base.TabView>(new TabView(LayoutMode.Content, 0, null, false)
		{
			LayoutMode = UI.LayoutMode.Shrink,
			MinHeight = 200,
			MinWidth = 200,
			
		});

		var propertiesPane = new UI.Control()
		{
			HorizontalLayoutMode = UI.LayoutMode.Absolute,
			AbsoluteWidth = 400,
			StyleName = Strings2.StringLookup.Decode2(-352106426 ^ -352101972),
			VerticalLayoutMode = LayoutMode.Shrink,
			LayoutDirection = LayoutDirection.Vertical,
			Padding = new Margin(0, 2),
		};
		tabView.AddCategory(Strings2.StringLookup.Decode2(1479641767 ^ 1479640987), Strings2.StringLookup.Decode2(291012805 ^ 291016991), propertiesPane);
		
		// Counts the rows built so far, to decide which rows get a separator.
		int left = 0;

		// `Item1` is the attribute, which builds the row's editor; `Item2` is the property, whose
		// name labels and identifies the row.
		var props = Discovery.TypeExtensions.GetAttributedProperties<UIEditorAttribute>(typeof(UI.Control)).ToArray();
		foreach (var paramEntry in props)
		{
            var editLine = new UI.Control()
            {
                HorizontalLayoutMode = UI.LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Padding = new Margin(6, 2),
            }; ;

			// Text rows report changes through `TextChanged`, which runs a full `Update`; other
			// rows only raise `OnControlValueChanged`.
			bool isText = paramEntry.Item2.Name == Strings2.StringLookup.Decode2(742288241 ^ 742288585);
			propertiesPane.Add(editLine);
			// A non-empty name on the attribute wins; otherwise the property name is split before
			// each uppercase letter.
			string label = string.IsNullOrEmpty(paramEntry.Item1.Name) ? StringExtensions.StringHelpers.InsertSeparatorBeforeUpper(paramEntry.Item2.Name) : paramEntry.Item1.Name;
			editLine.Add(new UI.Control()
				{
					Text = label + Strings2.StringLookup.Decode2(1258713638 ^ 1258716776),
					HorizontalLayoutMode = LayoutMode.Absolute,
					AbsoluteSize = new Vector2(200, 0),
					VerticalLayoutMode = LayoutMode.Content,
					Alignment = UI.Alignment.Left,
					StyleName = Strings2.StringLookup.Decode2(-250232721 ^ -250229695),
				}
			);
			var valueControlGroup = editLine.AddGet<UI.Control>(new UI.Control()
			{
				HorizontalLayoutMode = UI.LayoutMode.Fill,
				VerticalLayoutMode = LayoutMode.Shrink,
				LayoutDirection = LayoutDirection.Horizontal,
				Padding = new Margin(0, 0, 5, 0),
			});
			// Returns the value control and a refresh action; the getter means the row always
			// edits whatever is selected at that moment.
			var labelColorizer = paramEntry.Item1.CreateControl(() => SelectedControl, paramEntry.Item2, isText ? TextChanged : ValueChanged);
			labelColorizer.Item1.Name = paramEntry.Item2.Name;
			labelColorizer.Item1.OnAfterRenderAll += LabelColorizer_OnAfterRenderAll;
			// Lets the render handler shade the whole row, not just the value control.
			labelColorizer.Item1.Tag = editLine;
			valueControlGroup.Add(labelColorizer.Item1);
			ValueColorizer.Add(labelColorizer.Item2);

			var overrideToggle = editLine.AddGet<Controls.EditorToggle>(new Controls.EditorToggle(false, false));
			overrideToggle.VerticalAlignment = 0;
			overrideToggle.OnValueChanged += (b) =>
			{
				// Captured when the toggle fires, so later undo and redo act on this control even
				// if the selection has moved.
				var oldSelection = SelectedControl as Control;
                ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(-596020320 ^ -596112704));
				// The row refresh is registered as both do and undo, so the row is redrawn in
				// either direction.
				ActionManager.Get.Add(Strings2.StringLookup.Decode2(600149609 ^ -2143275378 ^ -1551580857), labelColorizer.Item2, labelColorizer.Item2);
                // `Set(true)` applies the toggle as the user left it. `Set(false)` first flips the
                // toggle silently, so each undo or redo inverts the override state.
                void Set(bool recordAction)
                {
                    if (!recordAction)
                    {
                        // Suppression stops the flip from re-running this handler and opening a
                        // nested group.
                        overrideToggle.SupressEvent = true;
						overrideToggle.Value = !overrideToggle.Value;
                        overrideToggle.SupressEvent = false;
                    }

                    if (overrideToggle.Value)
					{
						oldSelection.OverrideProperties.Add(paramEntry.Item2.Name);
						labelColorizer.Item1.InputEnabled = labelColorizer.Item1.PassInputDown = true;
						//side effects
						labelColorizer.Item2();
					}
					else
					{
						oldSelection.OverrideProperties.Remove(paramEntry.Item2.Name);
						labelColorizer.Item1.InputEnabled = labelColorizer.Item1.PassInputDown = false;
						//side effects
						oldSelection.UpdateFromTemplate(recordAction);
					}
                }
				Set(true);
				// Undo and redo can share `Set(false)` because they always alternate, and each
				// call inverts the state.
				ActionManager.Get.Add(Strings2.StringLookup.Decode2(-2091515158 ^ -2091418840), () => Set(false), () => Set(false));
				ActionManager.Get.CloseGroup();
            };
			OverrideToggleSetter.Add((overrideToggle, labelColorizer.Item1));
			// With 5 properties, `left` reaches 0, 1 and 2 below 3, so only the first three rows
			// get a separator after them.
			if (left++ < props.Length - 2)
			{
				propertiesPane.AddGet<UI.Control>(new UI.Control()
				{
					StyleName = Strings2.StringLookup.Decode2(719166228 ^ 719161654),
					VerticalLayoutMode = LayoutMode.Content,
					HorizontalLayoutMode = LayoutMode.Fill,
					Margin = new Margin(0, 2),
				});
			}
		}
		// Hooked up after all rows exist, so the first `Update` sees every toggle.
		Tree.OnSelected += x => SelectionChanged(x.Item2, true);
		Tree.SelectedNode = Tree.Root;
	}

	private void LabelColorizer_OnAfterRenderAll(UIRenderInfo arg1, Control arg2)
	{
		// Only rows whose input is disabled, meaning locked template properties, get drawn over.
		if (!arg2.InputEnabled)
		{
			using (var paint = new SKPaint())
			{
				// `Color` blend with black removes the value control's hue; the second rect then
				// darkens the whole row at alpha 64, only where pixels are already drawn.
				paint.BlendMode = SKBlendMode.Color;
				paint.Color = SKColors.Black;
				arg1.Canvas.DrawRect(arg2.GlobalBounds.ToSkiaRect(), paint);
				paint.BlendMode = SKBlendMode.SrcATop;
				paint.Color = new SKColor(0, 0, 0, 64);
				arg1.Canvas.DrawRect(((Control)arg2.Tag).GlobalBounds.ToSkiaRect(), paint);
			}
		}
	}

	private void SelectionChanged(Controls.TreeViewElement<Control> control, bool recordAction)
    {
		ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(1775697336 ^ 1775693708));
		// With no selection the property side is disabled, and the group is still closed.
		if (control == null)
		{
			rightControl.Enabled = false;
			ActionManager.Get.CloseGroup();
			return;
		}
		else
		{
			rightControl.Enabled = true;
			Update();
			ActionManager.Get.CloseGroup();
		}
    }

	void Update()
	{
		var control = SelectedControl as Control;
		// Decides whether the override toggles apply to this control at all.
		bool isTemplate = control.IsControlledByTemplate(Canvas);

		foreach (var (toggle, cont) in OverrideToggleSetter)
		{
			if (isTemplate)
			{
				toggle.Enabled = true;
				// Suppressed so loading the stored value is not recorded as a user toggle.
				toggle.SupressEvent = true;
				toggle.Value = control.OverrideProperties.Contains(cont.Name);
				toggle.SupressEvent = false;
				cont.InputEnabled = cont.PassInputDown = toggle.Value;
			}
			else
			{
				// Outside a template the toggles are inactive and every row stays editable.
				toggle.Enabled = false;
				cont.InputEnabled = cont.PassInputDown = true;
			}
		}

		foreach (var update in ValueColorizer)
			update.Invoke();
		OnControlValueChanged?.Invoke();
	}

	object GetSelectedObject() => SelectedControl;
	public event Action OnControlValueChanged;

	public void SelectControl(Control c, bool recordAction)
	{
		var node = Tree.FindTreeViewElement(control => control == c);
		// If `c` is not in the tree, nothing changes and no group is opened.
		if (node == null) return;
		ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(920631619 ^ 920627985));
		Tree.SetSelection(node, true, recordAction);
		node?.Expand(false, recordAction);
		ActionManager.Get.CloseGroup();
	}

    private void Tree2_OnKeyInput(Control tree, InputEvent ev)
    {
		// Ctrl+D fires on key release or on key repeat, so holding the keys adds several copies.
		if (ev.ModifierKeys.HasFlag(SDL_Keymod.LeftControl) && ev.Key == SDL_Keycode.d && (ev.KeyState == InputState.Up || ev.KeyState == InputState.Repeat))
		{
			if (Tree.SelectedNode != null)
			{
				var newControl = Tree.SelectedNode.Item.Duplicate();
				var parent = Tree.SelectedNode.Item.Parent;
				if (parent == null) parent = Tree.SelectedNode.Item; //undoable remove root wouldn't work otherwise
                // The copy joins the parent's children; undo removes that same instance.
                ActionManager.Get.Do(Strings2.StringLookup.Decode2(-1562310250 ^ -1562305564), () =>
                {
                    parent.Add(newControl);
                }, () =>
                {
                    parent.Remove(newControl);
                }, false);
			}
		}
    }

	/// <summary>
	/// Text changes can affect other rows, so all of them are refreshed.
	/// </summary>
	private void TextChanged() => Update();
	private void ValueChanged()
	{
		OnControlValueChanged?.Invoke();
	}


}
