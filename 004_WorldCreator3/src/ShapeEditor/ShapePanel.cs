/*
 * Builds a shape editor that, for each subclass of UIShape, prebuilds a column of property editors
 * and stores it with a combined refresh action, keyed by type. Select looks up the named shape in
 * the skin's shape file and refreshes the links of every draw element. It then selects the shape's
 * type in the combo box and swaps that type's column into editorContainer. Picking a type in the
 * combo box creates an instance of it, fills it from the current shape with UISkin.Populate and
 * stores it under the same name through an undoable ActionManager action. SetSkin must be called
 * before Select.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;

namespace ShapeEditor
{
    internal class ShapePanel : Control
    {
        UISkin skin;
        UIShape GetShape()
        {
            return shape;
        }
        UIShape shape;
        /// <summary>
        /// Maps each UIShape subclass to its prebuilt editor column and an action that refreshes
        /// all of that column's editors.
        /// </summary>
        Dictionary<Type, (Control, Action)> typeEditors;
        Control editorContainer;
        /// <summary>
        /// Name of the last selected shape, read by the combo box handler to know which entry to
        /// replace.
        /// </summary>
        string selectedName;
        ComboBox<Type> typeComboBox;

        public ShapePanel()
        {
            typeEditors = new Dictionary<Type, (Control, Action)>();
            base.LayoutMode = LayoutMode.Shrink;
            base.LayoutDirection = LayoutDirection.Vertical;
            // Lists the discovered shape types by their Name.
            typeComboBox = base.AddGet(new ComboBox<Type>((Type type) => type.Name)
            {
                Margin = new Margin(16f, 8f)
            });
            editorContainer = base.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Shrink,
                AbsoluteWidth = 300f
            });
            foreach (Type type in Discovery.TypeExtensions.GetSubclasses(typeof(UIShape)))
            {
                List<Action> refreshActions = new List<Action>();
                Control control = new Control
                {
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Shrink,
                    LayoutDirection = LayoutDirection.Vertical
                };
                foreach ((UIEditorAttribute, System.Reflection.PropertyInfo) valueTuple in Discovery.TypeExtensions.GetAttributedProperties<UIEditorAttribute>(type))
                {
                    Control row = new Control
                    {
                        HorizontalLayoutMode = LayoutMode.Fill,
                        VerticalLayoutMode = LayoutMode.Shrink,
                        LayoutDirection = LayoutDirection.Horizontal,
                        Padding = new Margin(4f)
                    };
                    control.Add(row);
                    string text = string.IsNullOrEmpty(valueTuple.Item1.Name) ? StringExtensions.StringHelpers.InsertSeparatorBeforeUpper(valueTuple.Item2.Name) : valueTuple.Item1.Name;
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
                    (Control, Action) editorControl = valueTuple.Item1.CreateControl(new Func<object>(GetShape), valueTuple.Item2, delegate
                    {
                    });
                    // Editors read the shape through GetShape at call time; the change callback
                    // passed to them does nothing.
                    editorRow.Add(editorControl.Item1);
                    refreshActions.Add(delegate
                    {
                        editorControl.Item2();
                    });
                }
                // Each type gets one combined refresh that runs the refresh of every editor in its
                // column.
                typeEditors.Add(type, (control, delegate
                {
                    foreach (Action action in refreshActions) action();
                }));
            }
            typeComboBox.SetElements(typeEditors.Keys.ToArray<Type>());
            typeComboBox.OnSelectionChanged += delegate(Type a, bool b)
            {
                // Selection changes that arrive with a false flag are ignored.
                if (!b) return;
                // Activator.CreateInstance needs a public parameterless constructor and throws if
                // the type has none.
                UIShape newShape = Activator.CreateInstance(a) as UIShape;
                // The indexer throws if selectedName is not a key in the shape file.
                UIShape originalShape = skin.ShapeFile.Shapes[selectedName];
                UISkin.Populate(originalShape, newShape);
                // The name is copied so the do and undo delegates always act on this entry, even
                // after another shape is selected.
                string shapeName = selectedName;
                ActionManager.Get.Do("custom", delegate
                {
                    skin.ShapeFile.Shapes[shapeName] = newShape;
                    // Re-selecting the name shows the editor column that matches the swapped-in
                    // shape's type.
                    Select(shapeName);
                }, delegate
                {
                    skin.ShapeFile.Shapes[shapeName] = originalShape;
                    Select(shapeName);
                }, false, null);
            };
        }

        public void SetSkin(UISkin a)
        {
            skin = a;
        }

        public void Select(string name)
        {
            selectedName = name;
            skin.ShapeFile.Shapes.TryGetValue(name, out shape);
            // Links are refreshed on every selection, including when the name is not found.
            foreach (var v in skin.DrawElements) v.Value.RefreshLinks(skin);
            if (shape == null)
            {
                base.Enabled = false;
                return;
            }
            typeComboBox.Select(shape.GetType());
            (Control, Action) valueTuple = typeEditors[shape.GetType()];
            // The editors reload from the new shape before the column is put back into the emptied
            // container.
            valueTuple.Item2();
            editorContainer.ClearAndDelete();
            editorContainer.Add(valueTuple.Item1);
        }
    }
}
