/*
 * Drives a dropdown whose choices depend on the bound control's first data function: the values of
 * an enum, an enumerable that the data returns, or every concrete type in the executing assembly
 * that can be assigned to the data type. The current choice's text is written to a named selection
 * child. A press on a named background child opens a shared popup under the control, and scrolling
 * over that child steps through the choices. A change of selection flows through UpdateData, which
 * stores the value (or an instance when the choices are types) and then notifies the
 * "onvaluechanged" custom property and the OnValueChanged event. Changing the control or either
 * name reruns Refresh, which releases the old handlers before adding new ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using EnumMapping;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
    [Annotations.Label("dropdown")]
    public class DropDownState : ControlState, IBooleanValue
    {
        [UIEditorAttributeString]
        public string SelectionControl
        {
            get => selectionName;
            set
            {
                selectionName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString]
        public string BackgroundControl
        {
            get => backgroundName;
            set
            {
                backgroundName = value;
                Refresh();
            }
        }

        public event Action<object> OnValueChanged;

        private string selectionName;
        private string backgroundName;
        /// <summary>
        /// True when the choices are Types; UpdateData then stores an instance of the chosen type
        /// instead of the Type itself.
        /// </summary>
        private bool createInstanceOnSelect;

        /// <summary>
        /// A single popup is created in the constructor and reused by every BackgroundClick, and
        /// its OnSelected stays subscribed for the state's lifetime.
        /// </summary>
        private PopupList elements;
        private Func<object, string> nameConverter;

        private Control selectionControl;
        private Control background;

        private object selectedItem;

        public DropDownState()
        {
            elements = new PopupList();
            elements.OnSelected += ElementsOnSelected;
        }

        public override void SetControl(Control control)
        {
            // Unlike the other states here, binding to a different control is allowed, because
            // Refresh unhooks the old background before looking up the new one.
            if (this.control == control) return; //Same Control

            this.control = control;

            Refresh();
        }

        private void ElementsOnSelected(object obj)
        {
            SetSelection(obj, true);
        }

        public override void Refresh()
        {
            // Must run before the lookups below, while the old background is still stored, or its
            // mouse and scroll handlers would stay attached.
            Release();

            selectionControl = control?.FindControl<Control>(c => c.Name == selectionName);
            background = control?.FindControl<Control>(c => c.Name == backgroundName);

            // Rebuilds the choices and shows the stored value with recordAction false, so this
            // sync is not recorded as a user action.
            UpdateUI();

            if (background != null)
            {
                background.OnMouseDown += BackgroundClick;
                background.OnScroll += BackgroundScroll;
            }
        }

        private void BackgroundScroll(Control arg1, InputEvent arg2)
        {
            if (selectedItem == null) return;

            // Array.IndexOf matches with Equals and returns -1 when the current item is not among
            // the values.
            var selectedIndex = Array.IndexOf(elements.Values, selectedItem);

            int index = selectedIndex;
            // A positive scroll moves to the previous choice and a negative scroll to the next;
            // zero leaves the index unchanged.
            if (arg2.Scroll > 0) index--;
            if (arg2.Scroll < 0) index++;
            index = IntExtensions.Wrap(index, 0, elements.Values.Length);
            SetSelection(elements.Values[index], true);
        }

        private void SetValues(IEnumerable<object> values, Func<object, string> nameConverter)
        {
            this.nameConverter = nameConverter;
            elements.SetValues(values, nameConverter);
        }

        private void SetSelection(object obj, bool recordAction)
        {
            // A null selection falls back to the first choice, so the label is not left blank
            // while choices exist.
            if (obj == null && elements.Count > 0 && elements.Values.Length > 0) obj = elements.Values[0];
            if (selectionControl != null && obj != null)
                selectionControl.Text = nameConverter == null ? obj?.ToString() : nameConverter(obj);
            // The label is set before this check, so selecting the current item again refreshes
            // its text without writing data.
            if (selectedItem == obj) return;
            selectedItem = obj;
            UpdateData(recordAction);
        }

        public override void Release()
        {
            if (background != null)
            {
                background.OnMouseDown -= BackgroundClick;
                background.OnScroll -= BackgroundScroll;
            }
        }

        public override void UpdateUI()
        {
            var dataInfo = control?.GetFirstDataFunction();
            // Reset on every rebuild, so switching from type choices to enum choices stops
            // instance creation.
            createInstanceOnSelect = false;
            if (dataInfo?.Type != null)
            {
                if (dataInfo.Type.IsEnum)
                {
                    var values = Enum.GetValues(dataInfo.Type).Cast<object>();
                    SetValues(values, o => MappingExtensions.ToDisplayString(o));
                    SetSelection(dataInfo.GetData(), false);
                }
                else if (dataInfo.GetData() is IEnumerable<object> enumerable)
                {
                    SetValues(enumerable, o => o.ToString());
                    SetSelection(dataInfo.GetSetData(), false);
                }
                else
                {
                    // An optional "typefilter" custom property of type Func<Type, bool> narrows
                    // the candidate types further.
                    var filter = control.GetCustomProperty("typefilter", true) as Func<Type, bool>;
                    var types = new List<Type>();
                    foreach (var t in Assembly.GetExecutingAssembly().GetTypes())
                    {
                        // Abstract types and interfaces cannot be created by
                        // Activator.CreateInstance, so they are never offered.
                        if (t.IsAbstract || t.IsInterface || !dataInfo.Type.IsAssignableFrom(t) || (filter != null && !filter(t))) continue;
                        types.Add(t);
                    }

                    createInstanceOnSelect = true;
                    SetValues(types, o =>
                    {
                        // A NameAttribute's Name labels the type when one is present; otherwise
                        // Type.ToString, the full type name, is used.
                        if (o is Type type && type.GetCustomAttribute<NameAttribute>()?.Name is string name) return name;
                        return o.ToString();
                    });
                    // Selects the runtime type of the current value; a null value falls back to
                    // the first type in SetSelection.
                    SetSelection(dataInfo.GetSetData()?.GetType(), false);
                }
            }
        }

        public override void UpdateData(bool recordAction)
        {
            object data = selectedItem;
            if (createInstanceOnSelect)
            {
                var cur = control.GetFirstDataFunction().GetData();
                var curType = cur?.GetType();
                // Picking the type the current object already has keeps that object, so its
                // settings are not replaced by a fresh default instance.
                if (curType == selectedItem as Type) data = cur;
                else if (selectedItem != null) data = Activator.CreateInstance(selectedItem as Type);
            }
            control.GetFirstDataFunction().SetData(data, recordAction);
            // The control-level callback runs before the event, and both receive the stored data,
            // not the Type.
            if (control.GetCustomProperty("onvaluechanged", true) is Action<object> onValueChanged) onValueChanged(data);
            OnValueChanged?.Invoke(data);
        }

        private void BackgroundClick(Control c, InputEvent e)
        {
            // The popup is anchored at the whole control's bottom-left corner, not at the
            // background child's.
            elements.Margin = new Margin(control.GlobalBounds.Left, control.GlobalBounds.Bottom, 0, 0);
            control.Canvas?.ShowPopup(elements, control);
        }
    }
}
