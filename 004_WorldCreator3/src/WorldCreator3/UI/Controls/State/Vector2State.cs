/*
 * Edits a Vector2 datum through two float textboxes labelled nameX and nameY. The boxes show the
 * data multiplied by scaling, and what is typed is divided by scaling before it is written. For
 * example, with scaling 100 and data (0.5, 2) the boxes show 50 and 200, and typing 150 into X
 * writes (1.5, 2). Each text change writes without recording an action. Pasting "x,y" fills both
 * boxes and records them as one undoable step. Refresh clears the control and rebuilds the labels
 * and textboxes.
 */
using System;
using System.Globalization;
using System.Numerics;
using Annotations;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
	[LabelAttribute("vector2control")]
	public class Vector2State : ControlState
	{
		private Control textboxX;
		private Control textboxY;
		private TextConverterFloat textConverterX;
		private TextConverterFloat textConverterY;

		private readonly float scaling;
		private readonly string nameX;
		private readonly string nameY;

		#region Lifecycle
		public Vector2State(float scaling, string nameX, string nameY)
		{
			this.scaling = scaling;
			this.nameX = nameX;
			this.nameY = nameY;
		}
		#endregion Lifecycle

		#region Control state interface
		public override void SetControl(Control control)
		{
			if (this.control == control) return;
			// Each state can be bound to only one control. Binding a different control afterwards
			// throws.
			if (this.control != null) throw new NotSupportedException();

			this.control = control;
			// Built without a canvas, it builds its textboxes when it is first drawn on one.
			control.OnBeforeRenderControl += (_, _) => { if (textboxX == null) Refresh(); };
			Refresh();
		}
		public override void Refresh()
		{
			Release();
			// Removes the labels and textboxes from earlier refreshes before rebuilding them.
			// Without a canvas it stops here, so the textboxes stay null until the first draw.
			control.Clear();
			if (control.Canvas == null) return;

			// Both names are padded to the longer length so the separators line up. For example,
			// "X" and "Yaw" become "X  " and "Yaw".
			int padLength = nameX.Length.Max(nameY.Length);

			// Only the X box gets a right margin of 6, which separates the X pair from the Y pair
			// on the same row.
			textboxX = CreateAxisTextbox(nameX.PadRight(padLength) + DataVisualizer.SeperatorCharText, out textConverterX, out var textStateX);
			textboxX.Margin = new Margin(0f, 0, 6f, 0);
			textboxY = CreateAxisTextbox(nameY.PadRight(padLength) + DataVisualizer.SeperatorCharText, out textConverterY, out var textStateY);

			textStateX.OnPaste += HandlePaste;
			textStateY.OnPaste += HandlePaste;

			UpdateUI();
		}

		private Control CreateAxisTextbox(string name, out TextConverterFloat tc, out TextState state)
		{
			control.AddGet(new Control() { StyleName = "name", LayoutMode = LayoutMode.Content, Text = name });
			var textbox = control.AddGet(new Control() { TemplateControl = "textbox" });
			textbox.UpdateFromTemplate(false);
			tc = new TextConverterFloat(float.MinValue, float.MaxValue, 1f);
			state = (TextState)textbox.State;
			state.Converter = tc;

			// Each text change writes the value unrecorded, so typing alone does not add undo
			// entries.
			tc.OnTextChanged += TextChanged;

			return textbox;
		}

		private void TextChanged(float obj)
		{
			SetValue(false);
		}

		private void HandlePaste(ref string pastedtext, ref bool abortpasting)
		{
			// "1.5,2" splits into 1.5 and 2. Text that does not split into exactly two parts, or
			// either part that does not parse, falls through to a normal paste into the focused
			// box.
			var split = pastedtext.Split(',');
			if (split.Length != 2) return;

			if (!float.TryParse(split[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var x)) return;
			if (!float.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var y)) return;

			// Stops the normal paste, since both boxes are filled below.
			abortpasting = true;
			// Groups the two textbox pastes and the recorded write so a single undo reverts all of
			// them.
			ActionManager.Get.OpenGroup("For paste control");
			((TextState)textboxX.State).Paste(x.ToString(CultureInfo.InvariantCulture), true);
			((TextState)textboxY.State).Paste(y.ToString(CultureInfo.InvariantCulture), true);
			SetValue(true);
			ActionManager.Get.CloseGroup();
		}

		public override void Release()
		{
		}

		public override void UpdateUI()
		{
			// No textboxes exist until the control has a canvas, so there is nothing to show yet.
			if (textboxX == null) return;
			var value = GetValue();
			((TextState)textboxX.State).SetText(value.X.ToString(CultureInfo.InvariantCulture), false);
			((TextState)textboxY.State).SetText(value.Y.ToString(CultureInfo.InvariantCulture), false);
		}
		public override void UpdateData(bool recordAction)
		{
			SetValue(recordAction);
		}
		#endregion Control state interface

		#region Value interface
		private Vector2 GetValue()
		{
			var controlValue = control?.GetFirstDataFunction(true)?.GetData();
			if (controlValue is Vector2 value)
			{
				return value * scaling;
			}
			// Data that is missing or not a Vector2 is shown as (0, 0).
			return default;
		}
		private void SetValue(bool recordAction)
		{
			// Reverses the display scaling. For example, with scaling 10, boxes showing 5 and 20
			// write (0.5, 2).
			var value = new Vector2(textConverterX.Value, textConverterY.Value) / scaling;
			control?.GetFirstDataFunction(true)?.SetData(value, recordAction);
		}
		#endregion Value interface
	}
}
