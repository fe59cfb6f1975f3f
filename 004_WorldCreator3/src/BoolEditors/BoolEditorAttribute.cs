/*
 * Edits a bool property: the toggle's new value (Item1 of the event argument) is written by
 * reflection to whatever object objectGetter returns at that moment, then valueChangedCallback
 * runs; the returned action copies the property back into the toggle.
 */
using System;
using System.Numerics;
using System.Reflection;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;

namespace BoolEditors
{
    class BoolEditorAttribute : UIEditorAttribute
    {
        public BoolEditorAttribute(string name = null) : base(name)
        {

        }

        public override (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            EditorToggle toggle = new EditorToggle(false, true);
            toggle.OnValueChanged += b =>
            {
                property.SetValue(objectGetter(), b.Item1);
                valueChangedCallback();
            };
            return (toggle, () => toggle.Value = (bool)property.GetValue(objectGetter()));
        }
    }
}
