/*
 * Shows whether one distribution effect is enabled and selected by switching the style of a named
 * child control. A left double-click toggles the effect on or off and reports a change. A
 * selection event from the biome settings restyles the item. Refresh releases both subscriptions
 * before adding them again, so repeated refreshes keep one handler each.
 */
using System;
using Annotations;
using ImGuiNET;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls.State
{
    [Label("DistributionEffectListItem")]
    public class DistributionEffectListItem : ControlState
    {
        private string selectedStyle;
        private string defaultStyle;

        private string selectionControlName;
        private Control selectionControl;
        
        [UIEditorAttributeString] 
        public string SelectionControl
        {
            get => selectionControlName;
            set
            {
                selectionControlName = value;
                Refresh();
            }
        }

        public override void SetControl(Control control)
        {
            if (this.control == control) return;
            if (this.control != null) throw new NotSupportedException();
            this.control = control;
            defaultStyle = control.StyleName;
            Refresh();
        }

        private void Changed()
        {
            // The change kind comes from the control's custom property named changetype. Without
            // it, nothing is reported.
            var changesType = control?.GetCustomProperty("changetype");
            if (changesType != null)
            {
                WorldCreator.Change((PropertyChangedType)changesType);
            }
        }

        public override void Refresh()
        {
            Release();
            // The event lives on the global biome settings, so this item keeps receiving it until
            // Release unsubscribes.
            WorldCreator.Properties.BiomeSettings.OnDistributionEffectSelected += BiomeSettingsOnOnDistributionEffectSelected;
            selectionControl = control?.FindControl(c => c.Name == selectionControlName, true, true);
            if (control != null) control.OnDoubleClick += ControlOnDoubleClick;
            UpdateUI();
        }

        private void ControlOnDoubleClick(Control arg1, InputEvent arg2)
        {
            // Only a left-button double-click toggles the effect; any other button is ignored.
            if (arg2.MouseButton != InputEvent.MouseButtonLeft) return;
            var distributionEffect = control?.GetFirstDataFunction()?.GetObject() as DistributionEffect;
            distributionEffect.Enabled = !distributionEffect.Enabled;
            UpdateUI();
            Changed();
        }

        private void BiomeSettingsOnOnDistributionEffectSelected(DistributionEffect obj)
        {
            UpdateUI();
        }

        public override void Release()
        {
            if (control != null) control.OnDoubleClick -= ControlOnDoubleClick;
            WorldCreator.Properties.BiomeSettings.OnDistributionEffectSelected -= BiomeSettingsOnOnDistributionEffectSelected;
        }

        public override void UpdateUI()
        {
            if (selectionControl == null) return;
            // The selection is read from the nearest ancestor whose state is a
            // DistributionEffectListState, and its selected effect is compared by reference with
            // this item's effect.
            DistributionEffectListState distributionEffectListState = control.FindParent(c => c.State is DistributionEffectListState)?.State as DistributionEffectListState;
            var distributionEffect = control?.GetFirstDataFunction()?.GetObject() as DistributionEffect;
            var selected = distributionEffectListState?.GetSelectedEffect() == distributionEffect;
            if (distributionEffect == null) return;
            // Four styles are possible: green when enabled and red when disabled, each in an
            // active variant when selected and a focus variant otherwise.
            if (distributionEffect.Enabled)
                selectionControl.StyleName = selected ? "controldistributionoptionsselectgreenactive" : "controldistributionoptionsselectgreenfocus";
            else
                selectionControl.StyleName = selected ? "controldistributionoptionsselectredactive" : "controldistributionoptionsselectredfocus";
        }

        public override void UpdateData(bool recordAction)
        {
        }
    }
}
