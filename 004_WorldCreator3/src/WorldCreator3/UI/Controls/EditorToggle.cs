/*
 * A 15 by 15 on/off control that flips its state on each click, switches its style between
 * ToggleOn and ToggleOff, and raises OnValueChanged with the new state and whether a click caused
 * it. With recordAction set, each click runs inside an ActionManager group named toggle and
 * records delegates that reapply or invert the change.
 */
using System;
using System.Numerics;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls
{
    internal class EditorToggle : Control
    {
        private bool value;      

        private readonly bool recordAction;

        public bool Value
        {
            get => value;
            set => SetValue(value, false);
        }

        private void SetValue(bool value, bool userAction)
        {
            // Writing the current state again returns here, so there is no style change, no
            // recorded action and no event.
            if (this.value == value) return;

            this.value = value;

            this.StyleName = value ? "ToggleOn" : "ToggleOff";

            // Both delegates pass userAction false, so replaying them records nothing new; the
            // captured value is the new state, so the second delegate restores the old one.
            if(userAction && recordAction) ActionManager.Get.Add(
                "toggle",
                () => SetValue(value, false),
                () => SetValue(!value, false));

            if(!SupressEvent) OnValueChanged?.Invoke((value, userAction));
        }

        public bool SupressEvent { get; set; }

        public event Action<(bool enabled, bool userAction)> OnValueChanged;

        public EditorToggle(bool value = false, bool recordAction = true)
        {
            this.recordAction = recordAction;
            if (recordAction)
            {
                this.OnClick += (Control c, InputEvent e) =>
                {
                    ActionManager.Get.OpenGroup("toggle");

                    this.SetValue(!this.value, true);

                    ActionManager.Get.CloseGroup();
                };
            }
            else this.OnClick += (c, e) => SetValue(!this.value, true);

            LayoutMode = LayoutMode.Absolute;
            AbsoluteSize = new Vector2(15f, 15f);

            // Set directly rather than through SetValue, so construction raises no event and
            // records nothing.
            this.value = value;

            this.StyleName = this.value ? "ToggleOn" : "ToggleOff";
        }
    }
}
