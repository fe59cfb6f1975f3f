/*
 * Edits a string path property with a one-line text box and a "..." button that opens a file
 * dialog restricted to the filter given in the attribute. Typed text and dialog picks are both
 * written by reflection, with blank or whitespace text stored as null, and then reported through
 * valueChangedCallback; the returned action copies the property into the text box.
 */
using WorldCreator3.Util.Platform;
using System;
using System.ComponentModel;
using System.Numerics;
using System.Reflection;
using TextInput;
using WorldCreator3.UI.Controls;

namespace WorldCreator3.UI
{
    [Localizable(false)]
    public class UIEditorAttributeFile : UIEditorAttribute
    {
        FileDialog.Filter[] filters;

        public UIEditorAttributeFile(string filterName, string filters, string name = null) : base(name)
        {
            // The extension list is split on ';' into one filter entry, so ("Images", "png;jpg")
            // gives a single filter with two patterns.
            this.filters = new FileDialog.Filter[] { new FileDialog.Filter(filterName, filters.Split(';')) };
        }

        public override (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            //Create horizontal container to hold buttons
            Control container = new Control()
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink
            };
            var text = container.AddGet(new TextBox("", "", "Search...") { Multiline = false });
            text.HorizontalLayoutMode = LayoutMode.Fill;
            text.AddTextChanged((oldText, newText, byUser) =>
            {
                // Only user typing is written here; the dialog handler sets Text itself and writes
                // the property directly.
                if (byUser)
                {
                    property.SetValue(objectGetter(), string.IsNullOrWhiteSpace(newText) ? null : newText);
                    valueChangedCallback();
                }
            });
            container.AddGet(new Control()
            {
                StyleName = UILoader.GetStyle<Button>("EditorFileOpen"),
                Text = "...",
                LayoutMode = LayoutMode.Content
            }).OnClick += (c, e) =>
            {
                string filePath = text.Text;
                // The current text seeds the dialog, and nothing changes if it returns false.
                if (FileDialog.OpenFile(ref filePath, out string selectedPath, filters))
                {
                    text.Text = selectedPath;
                    property.SetValue(objectGetter(), string.IsNullOrWhiteSpace(selectedPath) ? null : selectedPath);
                    valueChangedCallback();
                }
            };
            return (container, () =>
            {
                text.Text = property.GetValue(objectGetter()) as string;
            });
        }
    }
}
