/*
 * Edits an enum or nullable-enum property through a combo box of the enum's names; user picks are
 * parsed and written by reflection, and the returned action selects the current value.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Reflection;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;

namespace EnumEditors
{
    class EnumEditorAttribute : UIEditorAttribute
    {
        public EnumEditorAttribute(string name = null) : base(name)
        {

        }

        public override (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            // For a Nullable<T> property this gives T; otherwise it gives the declared type.
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

            string[] content = Enum.GetNames(type);
            ComboBox<string> comboBox = new ComboBox<string>();
            comboBox.SetElements(content);
            comboBox.OnSelectionChanged += (s, byUser) =>
            {
                // Skips selections made by the refresh action.
                if (!byUser) return;
                if (Enum.TryParse(type, s, true, out object o))
                {
                    property.SetValue(objectGetter(), o);
                    valueChangedCallback();
                }
            };
            return (comboBox, () =>
            {
                object o = property.GetValue(objectGetter());
                // A null value shows the first name but leaves the property null.
                if (o == null) comboBox.Select(0);
                else comboBox.Select(o.ToString());
            });
        }
    }
}
