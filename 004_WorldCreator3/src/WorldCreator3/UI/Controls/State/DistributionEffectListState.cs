/*
 * Edits the ordered effect list of a DistributionProperty, which it reaches through the owning
 * control's first data function. It builds one item control per effect and turns duplicate,
 * remove, add, move and select gestures into list changes. Recorded changes go through
 * ActionManager.Get.Do with a do delegate and an undo delegate. Each delegate that alters the list
 * also calls WorldCreator.Change with the PropertyChangedType stored in the control's
 * "DistributionProperty" custom property, when one is set. The selected effect is read and written
 * through callbacks stored on the control, or else through
 * BiomeSettings.SelectedDistributionEffect. Setting it refreshes every list of this kind in the
 * enclosing TreeView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldrid;
using Annotations;
using Discovery;
using WorldCreator3;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;
using Distributions = WorldCreator3.Settings.Distributions;

namespace WorldCreator3.UI.Controls.State
{
    [LabelAttribute("DistributionEffectList")]
    public class DistributionEffectListState : ModifyListState
    {
        /// <summary>
        /// Stored on the tree under their names, they replace the global effect selection.
        /// </summary>
        public delegate object GetDistributionSelectionCallback();
        /// <summary>
        /// Counterpart of the getter callback: SetSelectedEffect looks it up under the custom
        /// property name "SetDistributionSelectionCallback" and hands it the effect to select.
        /// </summary>
        public delegate void SetDistributionSelectionCallback(object effect);

        public DistributionEffectListState()
        {

        }
        public override void Release()
        {
            base.Release();
        }
        /// <summary>
        /// Inserts a WcDuplicate copy directly after the source effect as one undoable action, and
        /// undo removes that copy again. The final callback disposes the copy when it receives
        /// false. Example: with a source at index 2 of 5, insertIndex is 3 and the copy is inserted
        /// there. With the source at index 4, insertIndex is 5, which equals Count, so the copy is
        /// appended.
        /// </summary>
        protected override void Duplicate(Control c)
        {
            DistributionProperty parameter = control?.GetFirstDataFunction()?.GetData() as DistributionProperty;
            var param = c.GetFirstDataFunction().GetData() as Distributions.DistributionEffect;
            // If Effects is null the nullable stays empty and nothing happens; an effect not found
            // gives IndexOf -1, so insertIndex becomes 0.
            int? insertIndex = (parameter.Effects?.IndexOf(param) + 1);
            if (insertIndex.HasValue && param != null)
            {
                Distributions.DistributionEffect eff = param.WcDuplicate();
                // Read once here so the do and undo delegates report the same change type whenever
                // they are replayed.
                object changeObj = control?.GetCustomProperty("DistributionProperty");
                ActionManager.Get.Do(nameof(DistributionEffectListState), delegate
                {
                    if (insertIndex == parameter.Effects.Count)
                        parameter.Effects.Add(eff);
                    else
                        parameter.Effects.Insert(insertIndex.Value, eff);
                    if (changeObj != null)
                        WorldCreator.Change((PropertyChangedType)changeObj);
                }, delegate
                {
                    parameter.Effects.Remove(eff);
                    if (changeObj != null)
                        WorldCreator.Change((PropertyChangedType)changeObj);
                }, false, new Action<bool>((wasDone) => { if (!wasDone) { eff.Dispose(); } }));
            }
        }
        public override void Refresh()
        {
            base.Refresh();
        }
        /// <summary>
        /// With recordAction false, the effect is removed at once and no undo entry is made.
        /// Otherwise the removal is recorded, and undo puts the effect back at its old index.
        /// Example: removing index 1 of 3 leaves Count 2, so undo inserts at 1. Removing index 2
        /// leaves Count 2 too, which equals the index, so undo appends.
        /// </summary>
        protected override void Remove(Control c, bool recordAction)
        {
            object obj = control?.GetCustomProperty("DistributionProperty");
            List<Distributions.DistributionEffect> list = (control?.GetFirstDataFunction()?.GetData() as DistributionProperty)?.Effects;
            Distributions.DistributionEffect effect = c.GetFirstDataFunction()?.GetData() as Distributions.DistributionEffect;
            // Taken before anything is removed, because the undo delegate needs the original
            // position.
            int index = list.IndexOf(effect);
            if(!recordAction)
            {
                list.Remove(effect);
                if (obj != null)
                    WorldCreator.Change((PropertyChangedType)obj);
            }
            else
            ActionManager.Get.Do(nameof(DistributionEffectListState), delegate
            {
                list.Remove(effect);
                if (obj != null)
                    WorldCreator.Change((PropertyChangedType)obj);
            }, delegate
            {
                if(list.Count == index)
                    list.Add(effect);
                else
                    list.Insert(index, effect);
                if (obj != null)
                    WorldCreator.Change((PropertyChangedType)obj);
            });
        }
        /// <summary>
        /// Sends the same change notification as the edit paths, without touching the list.
        /// </summary>
        private void Changed()
        {
            object obj = control?.GetCustomProperty("DistributionProperty");
            if (obj != null)
                WorldCreator.Change((PropertyChangedType)obj);
        }
        /// <summary>
        /// Rebuilds every item from scratch. It releases each child's state, deletes the children
        /// and then adds one templated control per effect in list order, so item order always
        /// matches the list.
        /// </summary>
        public override void UpdateUI()
        {
            if (container == null)
                return;

            foreach (Control c in container)
            {
                // Children's states are released before ClearAndDelete, while the children can
                // still be reached.
                c.State?.Release();
            }
            container.ClearAndDelete();
            container.Padding = new Margin(2, 0, 0, 0);
            container.OverrideProperties.Add(nameof(Control.TemplateControl));
            DistributionProperty a = control?.GetFirstDataFunction()?.GetData() as DistributionProperty;
            if (a != null && container != null)
            {
                foreach (Distributions.DistributionEffect param in a.Effects)
                {
                    Control c = new Control();
                    c.TemplateControl = itemTemplate;
                    // Each item's data function returns the effect captured in this iteration,
                    // which is how Duplicate, Remove, Select and OnControlMoved recover the effect
                    // from an item control.
                    c.DataObjectFunc = new UIPropertyInfo(() => { return param; }, null, null);
                    // The localization key is "DistributionEffect" plus the type name with that
                    // text removed wherever it occurs, so a type named NoiseDistributionEffect
                    // gives the key DistributionEffectNoise.
                    c.SetCustomProperty("headerText", Localization.Get("DistributionEffect" + param.GetType().Name.Replace("DistributionEffect", "")));
                    c.OverrideProperties.Add(nameof(Control.TemplateControl));
                    c.IgnoreInTemplate = true;
                    c.DelayDragging = true;
                    AddElement(c);
                }
            }
        }
        /// <summary>
        /// Empty: every edit writes straight to the effect list inside its own action, so there is
        /// nothing to copy back.
        /// </summary>
        public override void UpdateData(bool recordAction)
        {

        }

        /// <summary>
        /// insertIndex counts slots before the moved item is taken out, so for a downward move it
        /// is lowered by one to address the list after RemoveAt. Example: with [A,B,C,D] and A
        /// (index 0) dropped at slot 3, insertIndex becomes 2 and the result is [B,C,A,D]. Undo
        /// removes at 2 and reinserts at 0.
        /// </summary>
        protected override void OnControlMoved(Control c, int insertIndex)
        {
            DistributionProperty parameter = control?.GetFirstDataFunction()?.GetData() as DistributionProperty;
            var param = c.GetFirstDataFunction()?.GetData() as Distributions.DistributionEffect;
            if (parameter == null || param == null)
                return;

            int index = parameter.Effects.IndexOf(param);
            if (insertIndex > index)
                insertIndex--;
            object changeObj = control?.GetCustomProperty("DistributionProperty");
            ActionManager.Get.Do(nameof(DistributionEffectListState), delegate
            {
                parameter.Effects.RemoveAt(index);
                if (insertIndex == parameter.Effects.Count)
                    parameter.Effects.Add(param);
                else
                    parameter.Effects.Insert(insertIndex, param);
                if (changeObj != null)
                    WorldCreator.Change((PropertyChangedType)changeObj);
            }, delegate
            {
                // Undo reverses the move exactly: the item now sits at insertIndex, so it is taken
                // out there and put back at its original index.
                parameter.Effects.RemoveAt(insertIndex);
                if (index == parameter.Effects.Count)
                    parameter.Effects.Add(param);
                else
                    parameter.Effects.Insert(index, param);
                if (changeObj != null)
                    WorldCreator.Change((PropertyChangedType)changeObj);
            });
        }
        /// <summary>
        /// Set Selected DistributionEffect
        /// </summary>
        public void SetSelectedEffect(Distributions.DistributionEffect effect)
        {
            // A callback stored on the control takes precedence over the global BiomeSettings
            // selection.
            SetDistributionSelectionCallback call = control?.GetCustomProperty<SetDistributionSelectionCallback>("SetDistributionSelectionCallback");
            if (call != null)
            {
                call(effect);
            }
            else
            {
                WorldCreator.Properties.BiomeSettings.SelectedDistributionEffect = effect;
            }
            // Visits every item of the enclosing tree and redraws the first
            // DistributionEffectListState found under each one, so lists other than this one also
            // show the new selection.
            control?.FindParent<TreeView<DistributionProperty>>()?.ForAll((property) => true, (e) =>
            {
                DistributionEffectListState state = e.FindControl((c) => c.State is DistributionEffectListState, true, false)?.State as DistributionEffectListState;
                state?.container.UpdateControlsUI();
            });
        }
        /// <summary>
        /// Mirrors SetSelectedEffect: a getter callback on the control wins, and a result that is
        /// not a DistributionEffect comes back as null.
        /// </summary>
        public Distributions.DistributionEffect GetSelectedEffect()
        {
            GetDistributionSelectionCallback call = control?.GetCustomProperty<GetDistributionSelectionCallback>("GetDistributionSelectionCallback");
            if (call != null)
            {
                return call() as Distributions.DistributionEffect;
            }
            else
            {
                return WorldCreator.Properties.BiomeSettings.SelectedDistributionEffect;
            }
        }
        protected override void Select(Control c, InputEvent e, bool recordAction)
        {
            // Read before changing anything, so that undo can restore the earlier selection.
            Distributions.DistributionEffect selected = GetSelectedEffect();
            Distributions.DistributionEffect newSelected = c?.GetFirstDataFunction().GetObject() as Distributions.DistributionEffect;
            if (!recordAction)
            {
                SetSelectedEffect(newSelected);
            }
            else
                ActionManager.Get.Do(nameof(DistributionEffectListState) + "SelectedEffect", delegate
                {
                    SetSelectedEffect(newSelected);
                }, delegate
                {
                    SetSelectedEffect(selected);
                }, false, null);
        }
        /// <summary>
        /// Shows a popup under c listing the types that GetParameterDerivedTypes returns for
        /// DistributionEffect. Choosing one creates an instance with the type's public
        /// parameterless constructor and appends it. The recorded path also selects the new effect,
        /// and its undo restores the earlier selection. The unrecorded path leaves the selection as
        /// it was. Both paths rebuild the items with UpdateUI.
        /// </summary>
        protected override void Add(Control c, InputEvent e, bool recordAction)
        {
            PopupList popupList = new PopupList();
            List<object> obj = new List<object>();
            foreach (Type item in TypeExtensions.GetParameterDerivedTypes(typeof(Distributions.DistributionEffect)))
            {
                obj.Add(item);
            }
            popupList.SetValues(obj, (s) => Localization.Get("DistributionEffect" + ((Type)s).Name.Replace("DistributionEffect", "")), true);
            popupList.OnSelected += delegate (object o)
            {
                Distributions.DistributionEffect param = (Distributions.DistributionEffect)Activator.CreateInstance((Type)o);
                DistributionProperty parameter = control.GetFirstDataFunction().GetData() as DistributionProperty;
                object changeObj = control?.GetCustomProperty("DistributionProperty");
                if (!recordAction)
                {
                    parameter.Effects.Add(param);
                    if (changeObj != null)
                        WorldCreator.Change((PropertyChangedType)changeObj);
                    UpdateUI();
                }
                else
                {
                    // Captured when the popup choice is made, not when Add was called.
                    var selectedBefore = GetSelectedEffect();
                    var selectedAfter = param;
                    ActionManager.Get.Do(nameof(DistributionEffectListState), delegate
                    {
                        parameter.Effects.Add(param);
                        SetSelectedEffect(selectedAfter);
                        if (changeObj != null)
                            WorldCreator.Change((PropertyChangedType)changeObj);
                        UpdateUI();
                    }, delegate
                    {
                        parameter.Effects.Remove(param);
                        SetSelectedEffect(selectedBefore);
                        if (changeObj != null)
                            WorldCreator.Change((PropertyChangedType)changeObj);
                        UpdateUI();
                    }, false, new Action<bool>((wasDone) => { if (!wasDone) { param?.Dispose(); } }));
                }
            };
            // A margin at c's global bottom-left corner places the popup just below c.
            popupList.Margin = new Margin(c.GlobalBounds.Left, c.GlobalBounds.Bottom, 0, 0);
            control.Canvas.ShowPopup(popupList, c);
        }
    }
}
