/*
 * Builds and drives a compound editor for one bound smooth range value, which has an inner min–max
 * range plus a smoothing offset on each side. SetControl binds the state to a host control exactly
 * once and lays out three rows: a range slider for the inner range, two sliders for the offsets,
 * and four numeric sliders for typed entry. Every edit writes into the cached value, pushes the
 * whole value back through UpdateData(false), then refreshes the other row so both views agree.
 * Refresh pulls the outer bounds from the host's custom properties before UpdateUI rereads the
 * bound value.
 */
namespace WorldCreator3.UI.Controls.State
{
    [Annotations.LabelAttribute("separatesmoothrangeslider")]
    public class SeparateSmoothRangeSliderState : ControlState
    {
        /// <summary>
        /// Outer bounds for the inner range. The constructor sets them to 0 and 1, and Refresh
        /// replaces each one only when the host property is a float.
        /// </summary>
        private float min, max;
        /// <summary>
        /// Cached copy of the bound value. SmoothRangeF is a value type because it is used as
        /// SmoothRangeF?, so the callbacks' member assignments change this field in place before it
        /// is sent back.
        /// </summary>
        private WorldCreator3.Core.Types.SmoothRangeF value;

        private Control rangeSliderControl;
        private Control leftSmoothControl;
        private Control rightSmoothControl;
        private Control sliderContainer;
        private Control textboxContainer;
        /// <summary>
        /// Lower-row sliders. Each is refreshed by UpdateText and writes to the same cached value
        /// as the upper-row sliders.
        /// </summary>
        private App.Controls.Slider.FloatSlider smoothMinLabel;
        private App.Controls.Slider.FloatSlider smoothMaxLabel;
        private App.Controls.Slider.FloatSlider minLabel;
        private App.Controls.Slider.FloatSlider maxLabel;

        /// <summary>
        /// Binds the state to its host control once and builds the child controls.
        /// </summary>
        public override void SetControl(Control control)
        {
            // Binding the same control again does nothing, but a second, different control throws,
            // so a state instance serves only one host.
            if (this.control == control) return;
            if (this.control != null) throw new System.NotSupportedException();
            this.control = control;
            this.control.HorizontalLayoutMode = LayoutMode.Fill;
            this.control.VerticalLayoutMode = LayoutMode.Shrink;
            this.control.LayoutDirection = LayoutDirection.Vertical;

            // The getter reads straight from the bound data, not from the cache, and the setter
            // ignores anything that is not a RangeF. After an edit it refreshes only the
            // typed-entry row, not the slider that raised the edit.
            rangeSliderControl = this.control.AddGet<Control>(new Control
            {
                Name = Strings2.StringLookup.Decode2(~-1006664374 ^ 1006651729),
                TemplateControl = Strings2.StringLookup.Decode2(unchecked(-268987548 + 1002891098) ^ 733890880),
                DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is Core.Types.RangeF minMax) { this.value.InnerRange = minMax; UpdateData(false); UpdateText(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.InnerRange, new Core.Types.RangeF(0f, 0f), WorldCreator3.Settings.PropertyChangedType.Nothing)
            });

            sliderContainer = this.control.AddGet<Control>(new Control { LayoutDirection = LayoutDirection.Horizontal, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink});
            leftSmoothControl = sliderContainer.AddGet<Control>(new Control
            {
                Name = Strings2.StringLookup.Decode2(unchecked(-(-1640132639)) ^ 1640121471),
                TemplateControl = Strings2.StringLookup.Decode2(unchecked(-(-1640132639)) ^ 1640121455),
                Margin = new Margin(0, 5, 0, 0),
                DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is float minValue) { this.value.MinSmoothOffset = minValue; UpdateData(false); UpdateText(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.MinSmoothOffset, 0, WorldCreator3.Settings.PropertyChangedType.Nothing)
            });
            // Marks a looked-up property name as overridden on this child.
            leftSmoothControl.OverrideProperties.Add(Strings2.StringLookup.Decode2(unchecked(-(-892611700)) ^ 892606702));

            // Fixed 4-unit gap between the two offset sliders.
            sliderContainer.Add(new Control { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 4 });

            rightSmoothControl = sliderContainer.AddGet<Control>(new Control
            {
                Name = Strings2.StringLookup.Decode2(unchecked(-133992832 + -1551602149) ^ -1685591813),
                TemplateControl = Strings2.StringLookup.Decode2(-989613597 ^ -989625015),
                Margin = new Margin(0, 5, 0, 0),
                DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is float maxValue) { this.value.MaxSmoothOffset = maxValue; UpdateData(false); UpdateText(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.MaxSmoothOffset, 0, WorldCreator3.Settings.PropertyChangedType.Nothing)
            });
            rightSmoothControl.OverrideProperties.Add(Strings2.StringLookup.Decode2(-904732437 ^ -904735631));

            textboxContainer = this.control.AddGet<Control>(new Control { LayoutDirection = LayoutDirection.Horizontal, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink});

            // Copies two of the host's custom properties onto the offset row and sets a third to
            // false.
            sliderContainer.SetCustomProperty(Strings2.StringLookup.Decode2(-1091186771 ^ -1091175299), control.GetCustomProperty(Strings2.StringLookup.Decode2(~1515830501 ^ -1515816996), true));
            sliderContainer.SetCustomProperty(Strings2.StringLookup.Decode2(unchecked(-(-1819181894) ^ 1819193500)), control.GetCustomProperty(Strings2.StringLookup.Decode2(unchecked(1971105903 + -934513950 ^ 1036588941)), true));
            sliderContainer.SetCustomProperty(Strings2.StringLookup.Decode2(-2036318166 ^ -2036304882), false);
            minLabel = textboxContainer.AddGet<App.Controls.Slider.FloatSlider>(new App.Controls.Slider.FloatSlider { Margin = new Margin(0, 5, 0, 0) });
            // Replaces only the lower end and keeps the current upper end; the upper row is
            // refreshed afterwards, not this row.
            minLabel.DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is float min) { this.value.InnerRange = new(min, this.value.InnerRange.Max); UpdateData(false); UpdateSliderUI(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.Min, 0, WorldCreator3.Settings.PropertyChangedType.Nothing);
            // Fill spacers on each side of the offset pair push the min entry to the left edge and
            // the max entry to the right edge.
            textboxContainer.Add(new Control { HorizontalLayoutMode = LayoutMode.Fill });
            smoothMinLabel = textboxContainer.AddGet<App.Controls.Slider.FloatSlider>(new App.Controls.Slider.FloatSlider { Margin = new Margin(0, 5, 0, 0) });
            smoothMinLabel.DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is float minValue) { this.value.MinSmoothOffset = minValue; UpdateData(false); UpdateSliderUI(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.MinSmoothOffset, 0, WorldCreator3.Settings.PropertyChangedType.Nothing);
            // The unboxing casts need the host property to hold a boxed float; any other value
            // throws when the control is bound.
            smoothMinLabel.Min = (float)control.GetCustomProperty(Strings2.StringLookup.Decode2(291012805 ^ 291025923), true);
            smoothMinLabel.Max = (float)control.GetCustomProperty(Strings2.StringLookup.Decode2(969317105 ^ 969322029), true);
            textboxContainer.Add(new Control { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 6 });
            smoothMaxLabel = textboxContainer.AddGet<App.Controls.Slider.FloatSlider>(new App.Controls.Slider.FloatSlider { Margin = new Margin(0, 5, 0, 0) });
            smoothMaxLabel.DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is float maxValue) { this.value.MaxSmoothOffset = maxValue; UpdateData(false); UpdateSliderUI(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.MaxSmoothOffset, 0, WorldCreator3.Settings.PropertyChangedType.Nothing);
            smoothMaxLabel.Min = (float)control.GetCustomProperty(Strings2.StringLookup.Decode2(185842875 << 3 ^ 1486737694), true);
            smoothMaxLabel.Max = (float)control.GetCustomProperty(Strings2.StringLookup.Decode2(-1562546771 ^ -1562551951), true);
            textboxContainer.Add(new Control { HorizontalLayoutMode = LayoutMode.Fill });
            maxLabel = textboxContainer.AddGet<App.Controls.Slider.FloatSlider>(new App.Controls.Slider.FloatSlider { Margin = new Margin(0, 5, 0, 0) });
            // Mirror of the min entry: it replaces only the upper end and keeps the current lower
            // end.
            maxLabel.DataObjectFunc = new WorldCreator3.Settings.UIDataInfoDelegates(value => { if (value is float max) { this.value.InnerRange = new(this.value.InnerRange.Min, max); UpdateData(false); UpdateSliderUI(); } }, () => (this.control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?)?.Max, 0, WorldCreator3.Settings.PropertyChangedType.Nothing);

            // Runs once the children exist, because Refresh and UpdateUI use them.
            Refresh();
        }

        public override void Refresh()
        {
            // A missing host or a non-float property leaves the earlier bound in place. A new
            // bound is passed on to the range slider so that its track matches the limits of the
            // typed entries.
            Release(); if (control?.GetCustomProperty(Strings2.StringLookup.Decode2(353905161 << 2 ^ 1415617524), true) is float min)
            { this.min = min; rangeSliderControl.SetCustomProperty(Strings2.StringLookup.Decode2(62899846 ^ 62911830), this.min); }
            if (control?.GetCustomProperty(Strings2.StringLookup.Decode2(unchecked(-1393433717 + 1876080256) ^ 482650577), true) is float max)
            { this.max = max; rangeSliderControl.SetCustomProperty(Strings2.StringLookup.Decode2(-232037311 ^ -232040549), this.max); }
            UpdateUI();
        }

        public override void Release()
        {

        }

        /// <summary>
        /// Redraws the three upper-row sliders. Each one rereads the bound data through its getter.
        /// </summary>
        private void UpdateSliderUI()
        {
            // Calls for this row are made after UpdateData, so they show the value that was just
            // written.
            rangeSliderControl.UpdateControlsUI();
            leftSmoothControl.UpdateControlsUI();
            rightSmoothControl.UpdateControlsUI();
        }

        public override void UpdateUI()
        {
            // With no bound data, the cache falls back to default. It is read first, since the
            // text fields' limits come from it.
            value = (control?.GetFirstDataFunction(true)?.GetData() as Core.Types.SmoothRangeF?) ?? default;

            UpdateSliderUI();

            UpdateText();
        }

        /// <summary>
        /// Redraws the typed entries and limits the two range entries so their ends cannot cross.
        /// For example, with bounds 0 and 1 and an inner range of 0.2 to 0.7, the min entry is
        /// limited to 0–0.7 and the max entry to 0.2–1.
        /// </summary>
        private void UpdateText()
        {
            smoothMaxLabel.UpdateControlsUI();
            smoothMinLabel.UpdateControlsUI();
            minLabel.UpdateControlsUI();
            // These limits come from the cache and the outer bounds, so they are set again on
            // every call.
            minLabel.Min = min;
            minLabel.Max = value.Max;
            maxLabel.UpdateControlsUI();
            maxLabel.Min = value.Min;
            maxLabel.Max = max;
        }

        /// <summary>
        /// Sends the whole cached value, including both offsets, to the first data function. Edit
        /// callbacks pass false for recordAction. Without a host or a data function, nothing is
        /// written.
        /// </summary>
        public override void UpdateData(bool recordAction) => control?.GetFirstDataFunction(true)?.SetData(value, recordAction, null);

        /// <summary>
        /// Default outer bounds of 0 to 1 apply until Refresh reads float values from the host.
        /// </summary>
        public SeparateSmoothRangeSliderState()
        {
            min = 0f;
            max = 1f;
        }

    }
}
