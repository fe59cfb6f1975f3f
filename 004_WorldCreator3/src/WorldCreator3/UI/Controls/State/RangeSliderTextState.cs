/*
 * Builds and runs a range editor from three children it adds to the bound control: a
 * "slider"-templated range slider, a slider row, and a row holding two FloatSlider fields for the
 * lower and upper endpoints. The selected range is kept in the local value field. Each editor's
 * data setter updates value, writes it to the control's first data function with recordAction
 * false, and then refreshes the other views. Refresh reads the "min" and "max" custom properties
 * and forwards them to the slider. UpdateText limits each field by the opposite endpoint.
 */
using System;
using App.Controls.Slider;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;

namespace WorldCreator3.UI.Controls.State
{
    [Annotations.Label("rangeslidertext")]
    public class RangeSliderTextState : ControlState
    {
        /// <summary>
        /// Overall bounds of the range: 0 and 1 from the constructor, replaced in Refresh by float
        /// "min"/"max" custom properties of the control.
        /// </summary>
        private float min;
        private float max;

        /// <summary>
        /// this is the selected range
        /// </summary>
        private RangeF value;

        // ui
        private Control rangeSliderControl;
        private Control sliderContainer;
        private Control textboxContainer;
        private FloatSlider minLabel;
        private FloatSlider maxLabel;

        public RangeSliderTextState()
        {
            min = 0.0f;
            max = 1.0f;
        }

        /// <summary>
        /// A control can be bound only once: the same control again is ignored and a different one
        /// throws.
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

            // The setter takes a RangeF from the slider, stores it, writes it to the bound data
            // and refreshes both number fields. The getter reads the bound range of the outer
            // control.
            rangeSliderControl = this.control.AddGet(new Control { Name = "_rangeSlider", TemplateControl = "slider", DataObjectFunc = new UIDataInfoDelegates( /*data set*/ delegate (object o)
            {
                if (o is RangeF RangeF)
                {
                    this.value = RangeF;
                    UpdateData(false);
                    UpdateText();
                }
            }, /*data get*/ () => (this.control?.GetFirstDataFunction()?.GetData() as RangeF?).Value, new RangeF(0, 0)) });
            sliderContainer = this.control.AddGet(new Control { LayoutDirection = LayoutDirection.Horizontal, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink });
            textboxContainer = this.control.AddGet(new Control { LayoutDirection = LayoutDirection.Horizontal, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink });

            // The label settings are copied from the outer control onto the slider row.
            sliderContainer.SetCustomProperty("label", control.GetCustomProperty("label", true));
            sliderContainer.SetCustomProperty("labelwidth", control.GetCustomProperty("labelwidth", true));
            sliderContainer.SetCustomProperty("derect", false);

            minLabel = textboxContainer.AddGet(new FloatSlider { Margin = new Margin(0, 5, 0, 0) });
            // Editing the lower field replaces only Min and keeps the current Max. It then
            // refreshes the slider only, not the text fields.
            minLabel.DataObjectFunc = new UIDataInfoDelegates(
                /*data set */ delegate (object o)
                {
                    if (o is float f)
                    {
                        this.value = new RangeF(f, this.value.Max);
                        UpdateData(false);
                        UpdateSliderUI();
                    }
                },
                /*data get*/ () => (this.control?.GetFirstDataFunction()?.GetData() as RangeF?)?.Min, 0);

            // An empty Fill control between the two fields takes up the spare width of the row.
            textboxContainer.Add(new Control { HorizontalLayoutMode = LayoutMode.Fill });

            maxLabel = textboxContainer.AddGet(new FloatSlider { Margin = new Margin(0, 5, 0, 0) });
            maxLabel.DataObjectFunc = new UIDataInfoDelegates(
                /*data set */ delegate (object o)
                {
                    if (o is float f)
                    {
                        this.value = new RangeF(this.value.Min, f);
                        UpdateData(false);
                        UpdateSliderUI();
                    }
                },
                /*data get*/ () => (this.control?.GetFirstDataFunction()?.GetData() as RangeF?)?.Max, 0);

            // Refresh runs last because it writes to rangeSliderControl, which must already exist.
            Refresh();
        }

        public override void Refresh()
        {
            Release();

            // A property is used only when it is a float; otherwise the previous bound stays.
            if (control?.GetCustomProperty("min", true) is float min0)
            {
                min = min0;
                rangeSliderControl.SetCustomProperty("min", min);
            }
            if (control?.GetCustomProperty("max", true) is float max0)
            {
                max = max0;
                rangeSliderControl.SetCustomProperty("max", max);
            }

            UpdateUI();
        }

        public override void Release()
        {
        }

        private void UpdateSliderUI()
        {
            rangeSliderControl.UpdateControlsUI();
        }

        public override void UpdateUI()
        {
            // When the bound data is not a RangeF, the last local value is shown instead.
            if (control?.GetFirstDataFunction()?.GetData() is RangeF bound)
                this.value = bound;
            UpdateSliderUI();
            UpdateText();
        }

        /// <summary>
        /// Each field's limits depend on the other endpoint. For example, with bounds 0..1 and
        /// value 0.2..0.7, the lower field is limited to 0..0.7 and the upper field to 0.2..1, so
        /// the endpoints cannot cross through the fields.
        /// </summary>
        private void UpdateText()
        {
            minLabel.UpdateControlsUI();
            minLabel.Min = this.min;
            minLabel.Max = this.value.Max;

            maxLabel.UpdateControlsUI();
            maxLabel.Min = this.value.Min;
            maxLabel.Max = this.max;
        }

        public override void UpdateData(bool recordAction)
        {
            control?.GetFirstDataFunction()?.SetData(value, recordAction);
        }
    }
}
