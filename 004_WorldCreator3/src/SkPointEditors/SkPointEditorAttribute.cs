/*
 * Builds two float text boxes that edit the X and Y of an SKPoint property. The box at index 0
 * maps to X and the box at index 1 maps to Y. The pair is returned with a refresh action that
 * reloads both boxes from the property.
 */
using System;
using WorldCreator3.UI;
using System.Reflection;
using WorldCreator3.UI.Controls;
using TextInput;
using SkiaSharp;

namespace SkPointEditors
{
    class SkPointEditorAttribute : UIEditorAttribute
    {
        public SkPointEditorAttribute(string name = null) : base(name)
        {
        }

        public override (Control, Action) CreateControl(Func<object> resolveInstance, PropertyInfo property, Action onValueChange)
        {
            var control = new Control { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink };
            var actions = new Action[2];
            for (int i = 0; i < 2; i++)
            {
                // Only the first box gets 2 as its third margin value.
                var box = control.AddGet(new TextBox { HorizontalLayoutMode = LayoutMode.Fill, Margin = new(0, 0, i < 1 ? 2 : 0, 0) });
                var converter = new TextConverterFloat(float.MinValue, float.MaxValue, 1);
                int index = i;
                // SKPoint is a struct, so changing vec only changes a copy. It must be set back
                // with SetValue, or the edit would never reach the property.
                converter.OnTextChanged += (f) => { var vec = (SKPoint)property.GetValue(resolveInstance()); if (index == 0) vec.X = f; else vec.Y = f; property.SetValue(resolveInstance(), vec); onValueChange(); };
                box.Converter = converter;
                // Uses the same index mapping as the write handler, so that each box reloads the
                // coordinate it edits.
                actions[i] = () => { var vec = (SKPoint)property.GetValue(resolveInstance()); converter.Value = (index == 0 ? vec.X : vec.Y); };
            }
            return (control, () => { foreach (var a in actions) a(); });
        }
    }
}
