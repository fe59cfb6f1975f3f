/*
 * Looks up a named descendant of the bound control and caches it, so other code can reach that
 * container through ContainerControl. The lookup runs again whenever the bound control or the name
 * changes. The UI update, data update and release steps do nothing.
 */
using Annotations;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.UI.Controls.State
{
    [Label("container")]
    public class ContainerState : ControlState
    {
        private Control containerControl;
        private string containerControlName;
        
        [UIEditorAttributeString("Container Control")]
        public string ContainerName
        {
            get => containerControlName;
            set
            {
                containerControlName = value;
                Refresh();
            }
        }

        public Control ContainerControl => containerControl;

        public override void SetControl(Control control)
        {
            if (this.control == control) return;
            this.control = control;
            Refresh();
        }

        public override void Refresh()
        {
            // Searches below the bound control for the control whose Name equals the stored name.
            // With no bound control, the cached result becomes null.
            containerControl = control?.FindControl(c => c.Name == containerControlName, true, false);
        }

        public override void Release() { }

        public override void UpdateUI() { }

        public override void UpdateData(bool recordAction) { }
    }
}
