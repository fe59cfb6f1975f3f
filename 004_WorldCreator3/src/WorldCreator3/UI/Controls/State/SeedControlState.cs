/*
 * Drives a seed editor by finding named child controls inside the bound control (a textbox and
 * minus, plus, randomize, save and database buttons) and hooking their events. The seed itself
 * lives in the control's first data function as a uint: GetValue reads it, returning 0 when it is
 * absent or not a uint, and SetValue writes it. The buttons step the seed, randomize it, toggle it
 * in WorldCreator.Properties.Seeds, or list the saved seeds in a popup whose selection becomes the
 * new seed. Refresh always calls Release before rehooking, so handlers are not attached twice.
 */
using System;

namespace WorldCreator3.UI.Controls.State
{
    [Annotations.Label("seedcontrol")]
    public class SeedControlState : ControlState
    {
        // ui
        private Control textbox;
        private Control minus;
        private Control plus;
        private Control random;
        private Control save;
        private Control database;

        private TextConverterUint textConverter;

        /// <summary>
        /// Popup listing the saved seeds; it is created once, and its selected object is cast back
        /// to uint and written with recordAction true.
        /// </summary>
        private PopupList elements;

        public SeedControlState()
        {
            elements = new PopupList();
            elements.OnSelected += (o) =>
            {
                SetValue((uint)o, true);
                UpdateUI();
            };
        }

        /// <summary>
        /// Binds once: rebinding the same control is ignored and a different one throws.
        /// </summary>
        public override void SetControl(Control control)
        {
            if (this.control == control)
                return;
            if (this.control != null)
                throw new NotSupportedException();
            this.control = control;

            Refresh();
        }

        public override void Refresh()
        {
            // Unhooks handlers from the previously found children before searching again, so
            // repeated Refresh calls never double-subscribe.
            Release();

            textbox = control?.FindControl((Control c) => c.Name == "_seedtextbox", true, true);
            minus = control?.FindControl((Control c) => c.Name == "_minus", true, true);
            plus = control?.FindControl((Control c) => c.Name == "_plus", true, true);
            random = control?.FindControl((Control c) => c.Name == "_randomize", true, true);
            save = control?.FindControl((Control c) => c.Name == "_save", true, true);
            database = control?.FindControl((Control c) => c.Name == "_database", true, true);

            if (textbox != null)
            {
                // An existing uint converter on the textbox is reused; otherwise a new one
                // covering the whole uint range is installed. Either way TextChanged is
                // subscribed.
                if (textbox.State is TextState textState)
                {
                    if (textState.Converter is TextConverterUint textConverterUint)
                        textConverter = textConverterUint;
                    else
                        textState.Converter = textConverter = new TextConverterUint(0x00, 0xff_ff_ff_ff);
                    textConverter.OnTextChanged += TextChanged;
                }
            }

            if (minus != null) minus.OnClick += MinusClick;
            if (plus != null) plus.OnClick += PlusClick;
            if (random != null) random.OnClick += RandomClick;
            if (save != null) save.OnClick += SaveClick;
            if (database != null) database.OnClick += DatabaseClick;

            UpdateUI();
        }

        /// <summary>
        /// Typed text is written with recordAction false and without UpdateUI, so the textbox is
        /// not rewritten while the user types.
        /// </summary>
        private void TextChanged(uint obj)
        {
            SetValue(obj, false);
        }

        public override void Release()
        {
            if (textConverter != null)
                textConverter.OnTextChanged -= TextChanged;
            if (minus != null) minus.OnClick -= MinusClick;
            if (plus != null) plus.OnClick -= PlusClick;
            if (random != null) random.OnClick -= RandomClick;
            if (save != null) save.OnClick -= SaveClick;
            if (database != null) database.OnClick -= DatabaseClick;
        }

        public override void UpdateUI()
        {
            if (textbox?.State is TextState ts)
                ts.SetText(GetValue().ToString(), false);

            // The save icon shows a minus when the current seed is already saved (a click removes
            // it) and a plus otherwise.
            if (save != null) save.IconName = WorldCreator.Properties.Seeds.Contains(GetValue()) ? "minussign" : "plussign";
        }

        /// <summary>
        /// Writes the converter's current value back to the bound data.
        /// </summary>
        public override void UpdateData(bool recordAction)
        {
            if (textConverter != null)
                SetValue(textConverter.Value, recordAction);
        }

        private uint GetValue()
        {
            if (control?.GetFirstDataFunction()?.GetData() is uint v)
                return v;
            return 0;
        }

        private void SetValue(uint v, bool recordAction)
        {
            control?.GetFirstDataFunction()?.SetData(v, recordAction);
        }

        private void MinusClick(Control arg1, InputEvent arg2)
        {
            // Stopping at 0 keeps the uint subtraction from wrapping to the largest value;
            // PlusClick stops at the largest value for the same reason, so it cannot wrap to 0.
            if (GetValue() == 0)
                return;
            SetValue(GetValue() - 1, true);
            UpdateUI();
        }

        private void PlusClick(Control arg1, InputEvent arg2)
        {
            if (GetValue() == 0xff_ff_ff_ff)
                return;
            SetValue(GetValue() + 1u, true);
            UpdateUI();
        }

        private void RandomClick(Control arg1, InputEvent arg2)
        {
            SetValue((uint)WorldCreator.Random.Next(), true);
            UpdateUI();
        }

        /// <summary>
        /// Toggles the current seed in the saved list, then refreshes the save icon.
        /// </summary>
        private void SaveClick(Control arg1, InputEvent arg2)
        {
            if (WorldCreator.Properties.Seeds.Contains(GetValue()))
                WorldCreator.Properties.Seeds.Remove(GetValue());
            else
                WorldCreator.Properties.Seeds.Add(GetValue());
            UpdateUI();
        }

        private void DatabaseClick(Control arg1, InputEvent arg2)
        {
            // Saved seeds are copied into an object array for the popup, which is then shown
            // anchored at the database button.
            object[] values = new object[WorldCreator.Properties.Seeds.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = WorldCreator.Properties.Seeds[i];
            elements.SetValues(values, null, true);
            control?.Canvas.ShowPopup(elements, database);
        }
    }
}
