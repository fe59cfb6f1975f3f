/*
 * Implements a dropdown: a button that shows the current value's text and an arrow, opens a
 * PopupList on mouse down, and steps through the values when scrolled near its right edge.
 * UpdateUI fills the list from the first data function in one of three ways: an enum's values, an
 * enumerable returned by the data, or the concrete types in the executing assembly that can be
 * assigned to the data's type. Every selection passes through Select, which refreshes the text and
 * calls UpdateData only when the value changes. In type mode, UpdateData turns the chosen Type
 * back into an object before writing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EnumMapping;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Settings.Attributes;

namespace App.Dropdowns
{
    internal sealed class DropdownControl : Control, IBooleanValue
    {
        PopupList PopupList = new PopupList();

        public event Action<object>? OnValueChanged;


        Control valueControl;
        Control textControl;

        Func<object, string>? RenderFunc;
        object? CurrentValue;

        public bool SortEnumerable { get; set; } = true;

        public DropdownControl()
        {
            Name = "DropDown";

            PopupList.OnSelected += PopupList_OnSelected;

            HorizontalLayoutMode = LayoutMode.Fill;
            VerticalLayoutMode = LayoutMode.Absolute;
            VerticalAlignment = 0;
            AbsoluteHeight = 14;
            textControl = AddGet(new Control()
            {
                LayoutMode = LayoutMode.Fill,
                StyleName = "DropDownButton",
                LayoutDirection = LayoutDirection.Horizontal,
            });

            valueControl = textControl.AddGet(new Control()
            {
                Name = "Value",
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Content,
                VerticalAlignment = 0,
                StyleName = "DropDownText"
            });

            var arrow = textControl.AddGet(new Control()
            {
                Name = "Arrow",
                HorizontalLayoutMode = LayoutMode.Content,
                VerticalLayoutMode = LayoutMode.Content,
                IconName = "DropDownArrow",
                StyleName = "DropDownArrow",

                VerticalAlignment = 0,
                Margin = new Margin(0,0,5,0)
            });
 
            textControl.OnMouseDown += TextControl_OnMouseDown;
            textControl.OnScroll += TextControl_OnScroll;
        }

        private void PopupList_OnSelected(object a)
        {
            Select(a, true);
        }

        private void TextControl_OnScroll(Control arg1, InputEvent e)
        {
            // Scrolling only acts when the UI manager has not already handled a scroll and the
            // pointer is at or right of five pixels before the value area's right edge, which
            // covers the arrow.
            if (WorldCreator3.WorldCreator.UIManager.WasScrolled() || e.MousePosition.X < valueControl.GlobalBounds.Right - 5)
                return;

            if (PopupList.Values == null || CurrentValue == null)
                return;

            // IndexOf returns -1 when the value is missing. A positive Scroll then moves to the
            // previous item; for example, index 3 with Scroll +1 gives 2, and a missing value
            // gives -2, which the clamp turns into 0.
            var i = Array.IndexOf(PopupList.Values, CurrentValue);
            i -= Math.Sign(e.Scroll);
            // Consuming and deleting the event stops it from also scrolling a parent.
            e.Use();
            e.Delete();

            // The selection is deferred through the canvas, so the data write happens outside
            // event dispatch.
            arg1.Canvas.DeferEvent(() =>
            {
                Select(PopupList.Values[i.Clamp(0, PopupList.Values.Length - 1)], true);
            });
            
        }

        private void SetContent(IEnumerable<object> values, Func<object, string>? renderFunc, bool sortEnumerable)
        {
            this.RenderFunc = renderFunc;
            PopupList.SetValues(values, renderFunc, sortEnumerable);
        }

        private void Select(object? a, bool validate)
        {
            // A null selection falls back to the first list entry when the list has any.
            if (a == null && PopupList.Count > 0 && PopupList.Values!.Length > 0)
                a = PopupList.Values[0];

            if (valueControl != null)
                valueControl.Text = RenderFunc == null ? a?.ToString() : RenderFunc(a);

            // The text is refreshed even when the value is unchanged, so a new RenderFunc still
            // takes effect.
            if (CurrentValue == a)
                return;

            CurrentValue = a;
            UpdateData(validate);
        }

        /// <summary>
        /// Removes the two handlers that the constructor hooked onto textControl.
        /// </summary>
        public override void Release()
        {
            if (textControl != null)
            {
                textControl.OnMouseDown -= TextControl_OnMouseDown;
                textControl.OnScroll -= TextControl_OnScroll;
            }
        }

        protected override void UpdateUI()
        {
            var d = GetFirstDataFunction(true);
            if (d != null && d.Type != null)
            {
                if (d.Type.IsEnum)
                {
                    var v = Enum.GetValues(d.Type).Cast<object>();
                    // Enum values are not sorted and keep the order Enum.GetValues returns.
                    SetContent(v, o => MappingExtensions.ToDisplayString(o), false);
                    Select(d.GetData(), false);
                }
                else
                {
                    // When the data is itself an enumerable, it supplies the options, and the
                    // selection is read through GetSetData.
                    if (d.GetData() is IEnumerable<object> enumerable)
                    {
                        SetContent(enumerable, GetValueString, SortEnumerable);
                        Select(d.GetSetData(), false);
                    }
                    else
                    {
                        // An optional CustomTypeFilter predicate narrows the candidate types
                        // further.
                        var p = GetCustomProperty(WorldCreator3.Settings.Properties.CustomTypeFilter, true) as Func<Type, bool>;
                        var assemblyTypes = new List<Type>();
                        foreach (var t in Assembly.GetExecutingAssembly().GetTypes())
                        {
                            if (t.IsAbstract == true || t.IsInterface == true || d.Type.IsAssignableFrom(t) == false)
                                continue;
                            if (p != null && p(t) == false)
                                continue;
                            assemblyTypes.Add(t);
                        }

                        // This switches UpdateData into type mode, and nothing shown here resets
                        // it.
                        TypeOptions = true;
                        SetContent(assemblyTypes, GetTypeName, true);
                        // The selection is the runtime type of the current object. A null object
                        // makes Select fall back to the first listed type.
                        Select(d.GetSetData()?.GetType(), false);
                    }
                }
            }
        }

        private string GetValueString(object o)
        {
            return o.ToString()!;
        }

        private string GetTypeName(object o)
        {
            if(o is Type t)
            {
                // A NameAttribute with a non-null Name overrides the type's default string.
                var name = t.GetCustomAttribute<NameAttribute>();
                if(name?.Name != null)
                    return name.Name;
            }
            return o.ToString()!;
        }

        bool TypeOptions = false;

        /// <summary>
        /// The flag is passed on as the second argument to SetData; Select supplies it as validate.
        /// </summary>
        public override void UpdateData(bool a)
        {
            object? v = CurrentValue;
            if (TypeOptions)
            {
                var data = GetFirstDataFunction(true)!.GetData();
                var dt = data?.GetType();
                // For example, if the data is a TypeA instance and TypeA is chosen, the same
                // object is kept. If TypeB is chosen, a new TypeB is built with its parameterless
                // constructor.
                if (dt == CurrentValue as Type)
                    v = data;
                else if (CurrentValue != null)
                    v = Activator.CreateInstance((Type)CurrentValue);
            }

            GetFirstDataFunction(true).SetData(v, a, null);

            // After the write, the Changed custom property and then OnValueChanged both receive
            // the value that was written.
            var changed = GetCustomProperty(WorldCreator3.Settings.Properties.Changed, true) as Action<object?>;
            changed?.Invoke(v);

            OnValueChanged?.Invoke(v);
        }

        private void TextControl_OnMouseDown(Control arg1, InputEvent arg2)
        {
            // The popup is anchored to this control. Nothing is shown when Canvas is null.
            Canvas?.ShowPopup(PopupList, this);
        }
    }
}
