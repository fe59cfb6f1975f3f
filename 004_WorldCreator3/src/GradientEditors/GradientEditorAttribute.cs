/*
 * Builds a gradient editor control for a reflected property, writes each edit back through the
 * property, and returns a refresh action that reloads the control from the property's current
 * value.
 */
using System;
using WorldCreator3.UI;
using System.Reflection;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Skin.Shading;

namespace GradientEditors
{
    class GradientEditorAttribute : UIEditorAttribute
    {
        public GradientEditorAttribute(string name = null) : base(name)
        {
        }

        public override (Control, Action) CreateControl(Func<object> resolveInstance, PropertyInfo property, Action onValueChange)
        {
            var control = new GradientEditor();
            control.OnValueChanged += (c) => { property.SetValue(resolveInstance(), c); onValueChange(); };
            // The value is read with as, so a value that is not a UIGradient is passed on as null.
            return (control, () => control.Gradient = property.GetValue(resolveInstance()) as UIGradient);
        }
    }
}
