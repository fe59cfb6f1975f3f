/*
 * Edits an SKColor property: picker changes are written by reflection to the object objectGetter
 * currently returns, then reported via valueChangedCallback; the returned action reloads the
 * picker.
 */
using System;
using System.Numerics;
using System.Reflection;
using SkiaSharp;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;

namespace ColorEditors
{
    class ColorEditorAttribute : UIEditorAttribute
    {
        public ColorEditorAttribute(string name = null) : base(name)
        {

        }

        public override (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            ColorPicker colorPicker = new ColorPicker();
            colorPicker.OnValueChanged += c =>
            {
                property.SetValue(objectGetter(), c);
                valueChangedCallback();
            };
            return (colorPicker, new Action(() =>
            {
                // DisableEvents brackets only this load, so later user edits still reach the
                // handler.
                colorPicker.DisableEvents = true;
                colorPicker.Color = (SKColor)property.GetValue(objectGetter());
                colorPicker.DisableEvents = false;
            }));
        }
    }
}
