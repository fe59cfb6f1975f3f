/*
 * Edits a string property with a single-line text box, writing back only text-change notifications
 * whose third argument is true, then calling valueChangedCallback; Callback loads the property's
 * current value into the box.
 */
using System;
using System.Reflection;
using TextInput;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI;

namespace WorldCreator3.UI
{
    public class UIEditorAttributeString : UIEditorAttribute
    {
        public UIEditorAttributeString(string name = null) : base(name)
        {

        }

        public override (Control, Action) CreateControl (Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            TextBox textField = new TextBox ("ListTextfield", "", "");
            textField.Multiline           = false;
            textField.HorizontalLayoutMode= LayoutMode.Fill;
            textField.AddTextChanged ((o, n, c) =>
            {
                if (c)
                {
                    // Blank or whitespace-only text such as "  " is stored as null, not as the
                    // spaces.
                    property.SetValue (objectGetter (), string.IsNullOrWhiteSpace (n) ? null : n);
                    valueChangedCallback ();
                }
            });

            void Callback ()
            {
                textField.Text = property.GetValue (objectGetter ()) as string;
            }

            return (textField, Callback);
        }
    }
}
