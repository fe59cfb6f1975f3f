/*
 * Builds a row of four float text boxes that each edit one indexed component of a Margin property.
 * Each box writes its own component and leaves the others as they are. The row is returned with
 * one refresh action that runs every box's reload in order.
 */
using System;
using WorldCreator3.UI;
using System.Reflection;
using WorldCreator3.UI.Controls;
using TextInput;
using SkiaSharp;

namespace MarginEditors
{
    class MarginEditorAttribute : UIEditorAttribute
    {
        public MarginEditorAttribute(string name = null) : base(name)
        {
        }

        public override (Control, Action) CreateControl(Func<object> resolveInstance, PropertyInfo property, Action onValueChange)
        {
            var control = new Control { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink };
            var actions = new Action[4];
            for (int i = 0; i < 4; i++)
            {
                // Boxes 0 to 2 get 4 as the third margin value and the last box gets 0.
                var box = control.AddGet(new TextBox { HorizontalLayoutMode = LayoutMode.Fill, Margin = new(0, 0, i < 3 ? 4 : 0, 0) });
                var converter = new TextConverterFloat(float.MinValue, float.MaxValue, 1);
                // Copying the loop variable gives each closure its own index instead of the shared
                // final value.
                int index = i;
                // The whole Margin is read and then set back, so only component index changes on
                // each edit.
                converter.OnTextChanged += (f) => { var vec = (Margin)property.GetValue(resolveInstance()); vec[index] = f; property.SetValue(resolveInstance(), vec); onValueChange(); };
                box.Converter = converter;
                actions[i] = () => { var vec = (Margin)property.GetValue(resolveInstance()); converter.Value = vec[index]; };
            }
            return (control, () => { foreach (var a in actions) a(); });
        }
    }
}
