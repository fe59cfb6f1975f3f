/*
 * A 14-by-14 checkbox whose checked state lives in a private flag kept in step with its first data
 * function. A mouse press flips the flag, writes it to the data with the undo flag set, notifies
 * subscribers through checkedChanged, then reads the data back so the flag matches whatever the
 * data now holds. The style name always follows the flag.
 */
namespace App.Controls.CheckBox
{
    internal sealed class CheckBox2 : WorldCreator3.UI.Control
    {
        private bool isChecked;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private System.Action<bool> checkedChanged;

        public void AddCheckedHandler(System.Action<bool> handler)
        {
            // CompareExchange installs the combined delegate only if the field still holds the
            // list read earlier; if another thread changed it meanwhile, the returned list becomes
            // the new base and the loop retries, so no concurrent subscription is lost.
            System.Action<bool> current = this.checkedChanged;
            while (true)
            {
                System.Action<bool> previous = current;
                System.Action<bool> updated = (System.Action<bool>)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.checkedChanged, updated, previous);
                if (System.Object.ReferenceEquals(current, previous))
                    break;
            }
        }

        public void RemoveCheckedHandler(System.Action<bool> handler)
        {
            System.Action<bool> current = this.checkedChanged;
            while (true)
            {
                System.Action<bool> previous = current;
                // Removing a handler that was never added leaves the list unchanged, and the swap
                // still succeeds, so the loop ends after one pass.
                System.Action<bool> updated = (System.Action<bool>)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.checkedChanged, updated, previous);
                if (System.Object.ReferenceEquals(current, previous))
                    break;
            }
        }

        public CheckBox2()
        {
            base.OnMouseDown += new System.Action<WorldCreator3.UI.Control, WorldCreator3.UI.InputEvent>(this.HandleMouseDown);
            base.AbsoluteWidth = 14f;
            base.AbsoluteHeight = 14f;
            base.Margin = new WorldCreator3.UI.Margin(0f, 7f, 0f, 7f);
            this.LayoutMode = WorldCreator3.UI.LayoutMode.Absolute;
        }

        private void HandleMouseDown(WorldCreator3.UI.Control sender, WorldCreator3.UI.InputEvent e)
        {
            this.isChecked = !this.isChecked;
            this.UpdateData(true);
            this.checkedChanged?.Invoke(this.isChecked);
            this.UpdateUI();
        }

        protected override void UpdateUI()
        {
            bool value = default;
            object c = GetFirstDataFunction(true)?.GetData();
            // Non-bool data or no data function keeps the local flag as it is, so an unbound
            // checkbox still toggles visually.
            if (c is bool)
            {
                value = (bool)c;
                this.isChecked = value;
            }
            this.UpdateAppearance();
        }

        public override void UpdateData(bool a)
        {
            GetFirstDataFunction(true)?.SetData(this.isChecked, a, null);
            this.UpdateAppearance();
        }

        private void UpdateAppearance()
        {
            if (this.isChecked)
            {
                this.StyleName = Strings2.StringLookup.Decode2(969317105 ^ 969323335);
                return;
            }
            this.StyleName = Strings2.StringLookup.Decode2(340014509 >> 3 ^ 42509181);
        }

        public override void Release()
        {
        }
    }
}
