/*
 * Builds an editor panel with one row for every property of UIShading marked with
 * UIEditorAttribute, each row holding a label, an editor control, a value label and a toggle. Each
 * row adds a closure to refreshActions, and both Select and ApplySkin run all of them to re-sync
 * the rows with the current shading. The toggle decides whether the shading keeps its own value
 * for a property: switching it off sets the property to null through an undoable ActionManager
 * action. Select and the toggle both read skin, so ApplySkin must be called before either is used.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;

namespace ShadingEditor
{
    internal class ShadingPanel : Control
    {
        /// <summary>
        /// The currently selected shading, or null when Select finds no entry for the name.
        /// </summary>
        UIShading shading;
        List<Action> refreshActions;
        UISkin skin;

        /// <summary>
        /// Passed to editors as a Func&lt;object&gt;, so they read whichever shading is selected at
        /// call time rather than one fixed instance.
        /// </summary>
        UIShading GetShading()
        {
            return shading;
        }

        /// <summary>
        /// Replaces the skin and then re-runs every row refresh; each refresh does nothing while no
        /// shading is selected.
        /// </summary>
        public void ApplySkin(UISkin a)
        {
            skin = a;
            foreach (var f in refreshActions)
            {
                f.Invoke();
            }
        }
        public ShadingPanel()
        {
            refreshActions = new List<Action>();
            base.LayoutMode = LayoutMode.Shrink;
            base.LayoutDirection = LayoutDirection.Vertical;
            // Fixed 300-wide column that receives one row per discovered property.
            Control propertyList = base.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Shrink,
                AbsoluteWidth = 300f,
                LayoutDirection = LayoutDirection.Vertical
            });
            using (IEnumerator<(UIEditorAttribute, PropertyInfo)> enumerator = Discovery.TypeExtensions.GetAttributedProperties<UIEditorAttribute>(typeof(UIShading)).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    (UIEditorAttribute, PropertyInfo) propertyEntry = enumerator.Current;
                    Control row = new Control
                    {
                        HorizontalLayoutMode = LayoutMode.Fill,
                        VerticalLayoutMode = LayoutMode.Shrink,
                        LayoutDirection = LayoutDirection.Horizontal,
                        Padding = new Margin(4f)
                    };
                    propertyList.Add(row);
                    // Uses the attribute's Name when it is non-empty, otherwise the property name
                    // passed through InsertSeparatorBeforeUpper.
                    string text = string.IsNullOrEmpty(propertyEntry.Item1.Name) ? StringExtensions.StringHelpers.InsertSeparatorBeforeUpper(propertyEntry.Item2.Name) : propertyEntry.Item1.Name;
                    row.Add(new Control
                    {
                        Text = text + " ",
                        HorizontalLayoutMode = LayoutMode.Absolute,
                        AbsoluteSize = new System.Numerics.Vector2(100f, 0f),
                        VerticalLayoutMode = LayoutMode.Content,
                        Alignment = Alignment.Left,
                        StyleName = "labelgreen"
                    });
                    Control editorRow = row.AddGet(new Control
                    {
                        HorizontalLayoutMode = LayoutMode.Fill,
                        VerticalLayoutMode = LayoutMode.Shrink,
                        LayoutDirection = LayoutDirection.Horizontal,
                        Padding = new Margin(0f, 0f, 5f, 0f)
                    });
                    (Control, Action) editorControl = propertyEntry.Item1.CreateControl(new Func<object>(GetShading), propertyEntry.Item2, new Action(MarkDirty));
                    // CreateControl returns the editor and an action that reloads it from the
                    // shading; MarkDirty is passed as the editor's change callback.
                    editorRow.Add(editorControl.Item1);
                    Control valueLabel = row.AddGet(new Control
                    {
                        StyleName = "labelred",
                        HorizontalLayoutMode = LayoutMode.Fill,
                        VerticalLayoutMode = LayoutMode.Content
                    });
                    // Shows the property's current value in the red label, or "null" when it has
                    // none.
                    Action refreshAction = delegate
                    {
                        object value = propertyEntry.Item2.GetValue(GetShading());
                        valueLabel.Text = "null , exported as : " + ((value == null) ? "null" : value.ToString()) + "!";
                    };
                    EditorToggle toggle = row.AddGet(new EditorToggle(false, true)
                    {
                        Alignment = Alignment.Right
                    });

                    // Item1 of the pair is the new toggle state; Item2 is passed negated as the
                    // fourth argument to Do.
                    toggle.OnValueChanged += delegate((bool, bool) b)
                    {
                        UIShading currentShading = GetShading();
                        // The shading is marked dirty before either branch, so switching the
                        // toggle on or off both count as a change.
                        currentShading.Dirty(skin.ShadingFile);
                        editorRow.Enabled = b.Item1;
                        valueLabel.Enabled = !b.Item1;
                        if (!b.Item1)
                        {
                            // The old value is read before Do runs, so the undo delegate can
                            // restore it after the property has been set to null.
                            object previousValue = propertyEntry.Item2.GetValue(currentShading);
                            ActionManager.Get.Do("custom", delegate
                            {
                                propertyEntry.Item2.SetValue(currentShading, null);
                                refreshAction();
                            }, delegate
                            {
                                propertyEntry.Item2.SetValue(currentShading, previousValue);
                            }, !b.Item2, null);
                        }
                        else
                        {
                            // When switched on, the editor reloads from the shading so it shows
                            // the value now in effect.
                            editorControl.Item2();
                        }
                    };
                    refreshActions.Add(delegate
                    {
                        UIShading selectedShading = GetShading();
                        if (selectedShading != null)
                        {
                            editorControl.Item2();
                            // InheritValues is switched off only for this read, so a non-null
                            // result means the shading holds its own value; it is then set back to
                            // true. For example, a property with no own value gives flag false,
                            // which disables the editor, enables the value label and turns the
                            // toggle off.
                            selectedShading.InheritValues = false;
                            bool flag = propertyEntry.Item2.GetValue(selectedShading) != null;
                            selectedShading.InheritValues = true;
                            editorRow.Enabled = flag;
                            valueLabel.Enabled = !flag;
                            toggle.Value = flag;
                            refreshAction();
                        }
                    });
                }
            }
        }


        public void Select(string name)
        {
            // TryGetValue leaves shading null for an unknown name; the panel is then disabled and
            // no refresh runs.
            skin.ShadingFile.Shading.TryGetValue(name, out shading);
            if (shading == null)
            {
                base.Enabled = false;
                return;
            }
            foreach (Action action in refreshActions)
            {
                action.Invoke();
            }
        }

        void MarkDirty()
        {
            GetShading().Dirty(skin.ShadingFile);
        }
    }
}
