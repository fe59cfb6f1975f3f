/*
 * Provides an "add distribution" button inside a bound control: clicking it opens a popup that
 * lists every type derived from DistributionProperty, except DistributionEffect types, under their
 * localized names. SetControl binds one control for good, sets its layout, then runs Refresh.
 * Refresh looks up the container and add-button children by name and hooks the button's click.
 * Release unhooks the click so that repeated Refresh calls don't stack handlers. Picking an entry
 * creates an instance of the chosen type and reports a BaseShapeChanged change.
 */
using System;
using System.Collections.Generic;
using Discovery;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
    [Annotations.Label("distribution")]
    public class DistributionState : ControlState
    {
        [UIEditorAttributeString]
        public string ContainerName
        {
            get => containerName;
            set
            {
                // Skipping an unchanged name avoids a needless Refresh, which would look the
                // children up again and rehook the click.
                if (value == containerName) return;
                containerName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString]
        public string AddButtonName
        {
            get => addName;
            set
            {
                if (value == addName) return;
                addName = value;
                Refresh();
            }
        }
        [UIEditorAttributeString]
        public string ToggleControl
        {
            get => toggleControlName;
            set
            {
                toggleControlName = value;
                Refresh();
            }
        }
        private Control addControl;
        private Control containerControl;
        private string containerName;
        private string addName;
        private string toggleControlName;
        private Control toggleControl;
        public override void SetControl(Control control)
        {
            if (this.control == control) return; //Same Control
            if (this.control != null) throw new NotSupportedException(); //Not supported to change control on UIState needs to be rebuild

            this.control = control;
            // The control fills the available width, shrinks to its content's height and stacks
            // its children vertically.
            this.control.HorizontalLayoutMode = LayoutMode.Fill;
            this.control.VerticalLayoutMode = LayoutMode.Shrink;
            this.control.LayoutDirection = LayoutDirection.Vertical;
            Refresh();
            UpdateUI();
        }

        public override void Refresh()
        {
            // Unhooks the previous add button first, so it does not keep a stale handler or
            // receive a second one.
            Release();
            // With no control bound, both lookups yield null and no click is hooked.
            containerControl = control?.FindControl<Control>(c => c.Name == containerName);
            addControl = control?.FindControl<Control>(c => c.Name == addName);
            if (addControl != null) addControl.OnClick += AddControlOnClick;
        }

        private void AddControlOnClick(Control arg1, InputEvent arg2)
        {
            var popup = new PopupList();
            var obj = new List<object>();
            foreach (var t in typeof(DistributionProperty).GetDerivedTypes())
            {
                // Effect types also derive from DistributionProperty but are left out of the list.
                if (typeof(DistributionEffect).IsAssignableFrom(t)) continue;
                // Wrapping the Type lets the popup show the localized text from
                // DistributionObj.ToString.
                obj.Add(new DistributionObj() { DistributionType = t });
            }

            popup.SetValues(obj);
            // A new popup is built on each click, so each one gets its own single Select
            // subscription.
            popup.OnSelected += Select;

            // Anchors the popup at the add button's bottom-left corner in global coordinates.
            popup.Margin = new Margin(addControl.GlobalBounds.Left, addControl.GlobalBounds.Bottom, 0, 0);
            control.Canvas.ShowPopup(popup, addControl);
        }

        private void Select(object obj)
        {
            // Every popup value is a DistributionObj, so the cast holds, and the type must have a
            // public parameterless constructor.
            var distribution = (DistributionProperty) Activator.CreateInstance(((DistributionObj) obj).DistributionType);
            WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
        }

        public override void Release()
        {
            if (addControl != null) addControl.OnClick -= AddControlOnClick;
        }

        public override void UpdateUI()
        {
        }

        public override void UpdateData(bool recordAction)
        {
        }

        private void DistributionSelected(DistributionSettings obj)
        {
        }

        public class DistributionObj
        {
            public Type DistributionType;

            public override string ToString()
            {
                // Replace strips every occurrence of "Distribution", so a type named
                // NoiseDistribution gives the key "distribution.Noise".
                var key = "distribution." + DistributionType.Name.Replace("Distribution", "");
                return Localization.Get(key);
            }
        }

        public class DistributionInfo
        {
            public DistributionProperty Property;
            public Action RemoveAction;
        }
    }
}
