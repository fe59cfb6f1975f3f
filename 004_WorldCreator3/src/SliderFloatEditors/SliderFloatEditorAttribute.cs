/*
 * Edits a float property with a slider that is limited to the min and max given to the attribute.
 * Slider changes are written straight to the property, and the refresh action reads the value back
 * into the slider.
 */
using System;
using WorldCreator3.UI;
using System.Reflection;
using WorldCreator3.UI.Controls;
using Discovery;

namespace SliderFloatEditors
{
    class SliderFloatEditorAttribute : UIEditorAttribute
    {
        private float min;
        private float max;
        public SliderFloatEditorAttribute(float min, float max, string name = null) : base(name)
        {
            this.min = min;
            this.max = max;
        }

        public override (Control, Action) CreateControl(Func<object> resolveInstance, PropertyInfo property, Action onValueChange)
        {
            // The slider starts at 0 until the returned refresh action is run.
            var slider = new TextBoxSliderFloat(min, max, 0f);
            slider.OnValueChanged += (f) => { property.SetValue(resolveInstance(), f); onValueChange(); };
            // The stored value passes through ConvertTo<float> instead of being cast directly.
            return (slider, () => slider.Value = Discovery.TypeExtensions.ConvertTo<float>(property.GetValue(resolveInstance())));
        }
    }
}
