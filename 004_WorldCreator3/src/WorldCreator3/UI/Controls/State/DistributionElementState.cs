/*
 * Binds three named child controls of an element to the Operation, Visible and View_weight
 * properties of the element's data object. SetControl assigns the control once, sets a vertical
 * fill/shrink layout and calls Refresh. Refresh finds each child by the name held in the matching
 * property. It then gives that child a UIPropertyInfo over the property, looked up by reflection
 * on the data object's runtime type. Changing any of the three names reruns Refresh, so the
 * bindings follow the new names.
 */
using WorldCreator3.UI.Rendering;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using System;
using System.Numerics;
using Newtonsoft.Json;
using System.Reflection;
using Annotations;

namespace WorldCreator3.UI.Controls.State
{
    [LabelAttribute("distributionelement")]
    public class DistributionElementState : ControlState
    {
        /// <summary>
        /// Set by Refresh and null when no child carries the configured name.
        /// </summary>
        Control operationControl;
        Control visibleControl;
        Control weightSliderControl;
        string operationControlName;
        string visibleControlName;
        string weightSliderControlName;
        [UIEditorAttributeString()]
        public string OperationControlName
        {
            get => operationControlName;
            set
            {
                // Skips Refresh when the name has not changed.
                if (value == operationControlName)
                    return;
                operationControlName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString()]
        public string WeightSliderControlName
        {
            get => weightSliderControlName;
            set
            {
                if (value == weightSliderControlName)
                    return;
                weightSliderControlName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString()]
        public string VisibleControlName
        {
            get => visibleControlName;
            set
            {
                if (value == visibleControlName)
                    return;
                visibleControlName = value;
                Refresh();
            }
        }
        /// <summary>
        /// Passing the control already held is a no-op. Assigning a different control after the
        /// first throws NotSupportedException, so one state serves only one control.
        /// </summary>
        public override void SetControl(Control control)
        {
            if (this.control == control)
                return;

            if (this.control != null)
                throw new NotSupportedException();

            this.control = control;
            this.control.HorizontalLayoutMode = LayoutMode.Fill;
            this.control.VerticalLayoutMode = LayoutMode.Shrink;
            this.control.LayoutDirection = LayoutDirection.Vertical;
            Refresh();
            UpdateUI();
        }
        public override void Refresh()
        {
            Release();

            operationControl = control?.FindControl((c) => c.Name == operationControlName, true, true);
            visibleControl = control?.FindControl((c) => c.Name == visibleControlName, true, true);
            weightSliderControl = control?.FindControl((c) => c.Name == weightSliderControlName, true, true);
            IUIDataInfo dataInfo = control?.GetFirstDataFunction();
            // Without a data function the children just found stay as they were and are not
            // rebound.
            if (dataInfo == null)
                return;
            if (operationControl != null)
            {
                // The getter calls dataInfo.GetData() each time, so the binding follows the
                // current data object. GetProperty returns null when the runtime type has no
                // public property of that name.
                operationControl.DataObjectFunc = new UIPropertyInfo(() => dataInfo.GetData(), dataInfo.GetData().GetType().GetProperty("Operation"), dataInfo.ControlAttribute);
                operationControl.Selectable = true;
            }
            if (visibleControl != null)
            {
                visibleControl.DataObjectFunc = new UIPropertyInfo(() => dataInfo.GetData(), dataInfo.GetData().GetType().GetProperty("Visible"), dataInfo.ControlAttribute);
                visibleControl.Selectable = true;
            }
            if (weightSliderControl != null)
            {
                weightSliderControl.DataObjectFunc = new UIPropertyInfo(() => dataInfo.GetData(), dataInfo.GetData().GetType().GetProperty("View_weight"), dataInfo.ControlAttribute);
                weightSliderControl.Selectable = true;
            }
        }
        public override void Release()
        {

        }
        /// <summary>
        /// Only checks its preconditions and returns; it changes nothing on the UI.
        /// </summary>
        public override void UpdateUI()
        {
            IUIDataInfo parameter = control?.GetFirstDataFunction();
            if (operationControl == null || parameter == null || (parameter.GetData() as DistributionProperty) == null)
                return;
        }
        public override void UpdateData(bool recordAction)
        {

        }
    }
}
