/*
 * Presents one distribution entry taken from the bound control's data function. It fills a named
 * container with a property editor generated for the entry's property object, and wires a named
 * button to remove the entry. Refresh tears down the previous editor and button handler before
 * rebuilding. UpdateUI simply calls Refresh, so every UI update regenerates the editor.
 */
using System.Collections.Generic;
using Annotations;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
    [Label("distributionContainer")]
    public class DistributionContainerState : ControlState
    {
        private Control container;
        private Control removeButton;
        
        private string containerName;
        private string removeButtonName;
        
        [UIEditorAttributeString] 
        public string ContainerName
        {
            get => containerName;
            set
            {
                // Assigning the same name again skips the rebuild.
                if (value == containerName) return;
                containerName = value;
                Refresh();
            }
        }

        [UIEditorAttributeString] 
        public string RemoveButtonName
        {
            get => removeButtonName;
            set
            {
                if (value == removeButtonName) return;
                removeButtonName = value;
                Refresh();
            }
        }

        private DistributionState.DistributionInfo distributionInfo;

        public override void SetControl(Control control)
        {
            if (this.control == control) return; 
            this.control = control; 
            Refresh();
        }

        public override void Release()
        {
            // Deletes the generated editor and unhooks the button, so the next Refresh does not
            // subscribe the click handler twice.
            container?.ClearAndDelete();
            if (removeButton != null) removeButton.OnClick -= RemoveButtonOnOnClick;
        }

        public override void UpdateUI()
        {
            Refresh();
        }

        public override void UpdateData(bool recordAction)
        {
        }

        public override void Refresh()
        {
            Release();
            distributionInfo = control?.GetFirstDataFunction()?.GetObject() as DistributionState.DistributionInfo;
            // With no DistributionInfo, the method stops right after the teardown.
            if (distributionInfo == null) return;
            container = control?.FindControl(c => c.Name == containerName, true, true);
            removeButton = control?.FindControl(c => c.Name == removeButtonName, true, true);

            if (removeButton != null) removeButton.OnClick += RemoveButtonOnOnClick;
            if (container != null)
            {
                container.ClearAndDelete();
                // Generates controls for the runtime type of the property. The getter lambda reads
                // the field on each call, so it follows later reassignments of distributionInfo.
                UIBuilder.BuildUI(container, distributionInfo.Property.GetType(), null, new UIPropertyInfo(() => distributionInfo.Property), PropertyChangedType.Nothing, true);
            }
        }

        private void RemoveButtonOnOnClick(Control arg1, InputEvent arg2)
        {
            // The removal runs through the canvas's deferred events rather than inside the click
            // handler. It removes the entry first, then this control.
            control.Canvas.DeferEvent(() => 
            {
                distributionInfo.RemoveAction();
                control.Remove();
            });
        }
    }
}
