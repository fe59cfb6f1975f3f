/*
 * An ON/OFF button over a bool in its first data function. A mouse press flips the local flag,
 * writes it with the undo flag, and reads the data back; every write also restyles the button and
 * raises OnValueChanged with the flag boxed. The toggled handlers run only from OnDataApplied, the
 * callback handed to SetData, so they see the value the data function reports back.
 */
namespace App.Controls.Toggle
{
    internal sealed class ToggleButton : WorldCreator3.UI.Control, WorldCreator3.UI.Controls.State.IBooleanValue
    {
        private bool isOn;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Action<bool> toggled;

        public event System.Action<object> OnValueChanged;

        /// <summary>
        /// Same compare-and-swap retry as a field-like event: a changed field means another thread
        /// won, and the loop recombines onto the newer list.
        /// </summary>
        public void AddToggledHandler(System.Action<bool> handler)
        {
            System.Action<bool> current = this.toggled;
            while (true)
            {
                System.Action<bool> previous = current;
                System.Action<bool> updated = (System.Action<bool>)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.toggled, updated, previous);
                if (System.Object.ReferenceEquals(current, previous))
                    break;
            }
        }

        public void RemoveToggledHandler(System.Action<bool> handler)
        {
            System.Action<bool> current = this.toggled;
            while (true)
            {
                System.Action<bool> previous = current;
                System.Action<bool> updated = (System.Action<bool>)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.toggled, updated, previous);
                if (System.Object.ReferenceEquals(current, previous))
                    break;
            }
        }

        public ToggleButton()
        {
            base.OnMouseDown += new System.Action<WorldCreator3.UI.Control, WorldCreator3.UI.InputEvent>(this.HandleMouseDown);
            this.LayoutMode = WorldCreator3.UI.LayoutMode.Content;
        }

        private void HandleMouseDown(WorldCreator3.UI.Control sender, WorldCreator3.UI.InputEvent e)
        {
            this.isOn = !this.isOn;
            this.UpdateData(true);
            this.UpdateUI();
        }

        protected override void UpdateUI()
        {
            bool value = default;
            object c = GetFirstDataFunction(true)?.GetData();
            if (c is bool)
            {
                value = (bool)c;
                this.isOn = value;
            }
            this.UpdateAppearance();
        }

        public override void UpdateData(bool a)
        {
            // With no data function bound, SetData is skipped and OnDataApplied is never passed
            // anywhere, so toggled handlers don't fire while OnValueChanged still does.
            GetFirstDataFunction(true)?.SetData(this.isOn, a, new System.Action<object>(this.OnDataApplied));
            this.UpdateAppearance();
            OnValueChanged?.Invoke(this.isOn);
        }

        private void UpdateAppearance()
        {
            if (this.isOn)
            {
                this.StyleName = Strings2.StringLookup.Decode2(-1710428029 ^ -1710429859);
                // Label text comes from the localized ON and Off strings, upper-cased with
                // invariant rules so both read in capitals regardless of culture.
                this.Text = WorldCreator3.Properties.Strings.Property_ON.ToUpperInvariant();
                return;
            }
            this.StyleName = Strings2.StringLookup.Decode2(1754985621 ^ 1754983721);
            this.Text = WorldCreator3.Properties.Strings.Property_Off.ToUpperInvariant();
        }

        private void OnDataApplied(object value)
        {
            // The reported value must be a boxed bool; anything else throws on the cast.
            toggled?.Invoke((bool)value);
        }

        public override void Release()
        {
        }
    }
}
