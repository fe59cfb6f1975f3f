/*
 * Creates a horizontal bar with two buttons, and each button opens a ProjectPresetList popup
 * filled from the first data function's PresetDirectory. The edit popup gets the onPresetSelected
 * callback. The select popup forwards hover changes through PresetChosen and reports on close
 * whether an item was picked. Both popups are anchored to the edit button.
 */
using System;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace PresetEditing {
	internal sealed class PresetSelectorBar : UI.Control{

		public event Action<object> PresetChosen;
		public event Action PresetsChanged;
		public event Action<bool> PresetPopupClosed;

		public PresetSelectorBar(Action<string> onPresetSelected){
			LayoutMode = UI.LayoutMode.Shrink;
			LayoutDirection = UI.LayoutDirection.Horizontal;
			Margin = new UI.Margin(2);

			UI.Control editButton = AddGet(new UI.Control {
				StyleName = UI.StyleNames.Button,
				LayoutMode = UI.LayoutMode.Content,
				Text = Strings.Button_EditPresets,
				Margin = new UI.Margin(0, 0, 4, 0)
			});
			editButton.OnClick += delegate {
				var presetList = new UI.Controls.State.ProjectPresetList(true, onPresetSelected);
				presetList.SetValues(GetFirstDataFunction(true)?.GetData() as PresetDirectory);
				Canvas.ShowPopup(presetList, editButton);
				// Focus is deferred so it is applied after the popup has been shown.
				Canvas.DeferEvent(delegate {
					presetList.Focus();
				});
			};

			UI.Control selectButton = AddGet(new UI.Control {
				StyleName = UI.StyleNames.Button,
				Text = Strings.Button_SelectPreset,
				LayoutMode = UI.LayoutMode.Content,
			});
			selectButton.OnClick += delegate {
				var presetList = new UI.Controls.State.ProjectPresetList(false, null);
				presetList.SetValues(GetFirstDataFunction(true)?.GetData() as PresetDirectory);
				Canvas.ShowPopup(presetList, editButton);
				// Set by OnSelected and read when the popup is removed, so PresetPopupClosed gets
				// true only if a preset was selected before the popup closed.
				bool selectionMade = false;
				presetList.OnHoverEnter += o => PresetChosen?.Invoke(o);
				// Sending null on hover leave tells listeners that no preset is being hovered.
				presetList.OnHoverLeave += () => PresetChosen?.Invoke(null);
				presetList.OnSelected += delegate {
					selectionMade = true;
				};
				presetList.OnRemoved += delegate {
					PresetPopupClosed?.Invoke(selectionMade);
				};
				Canvas.DeferEvent(delegate {
					presetList.Focus();
				});
				PresetsChanged?.Invoke();
			};
		}
	}
}
