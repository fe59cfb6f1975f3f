/*
 * Edits a float property through a text box whose converter limits input to the min and max given
 * to the attribute. Each converted value is written to the property, and a refresh action reloads
 * the value.
 */
using System;
using WorldCreator3.UI;
using System.Reflection;
using WorldCreator3.UI.Controls;
using TextInput;
using Discovery;

namespace TextConverterRangeEditors
{
    class FloatRangeEditorAttribute : UIEditorAttribute
    {
        private float min;
        private float max;
        public FloatRangeEditorAttribute(float min, float max, string name = null) : base(name)
        {
            this.min = min;
            this.max = max;
        }

        public override (Control, Action) CreateControl(Func<object> resolveInstance, PropertyInfo property, Action onValueChange)
        {
            var box = new TextConverterFloat(min, max, 1f);
            box.OnTextChanged += (f) => { property.SetValue(resolveInstance(), f); onValueChange(); };

            // The converter is both the source of change events and the refresh target. The
            // TextBox only hosts it, so the refresh action sets box.Value and never touches the
            // TextBox directly.
            return (new TextBox { HorizontalLayoutMode = LayoutMode.Fill, Converter = box }, () => box.Value = Discovery.TypeExtensions.ConvertTo<float>(property.GetValue(resolveInstance())));
        }
    }
}
