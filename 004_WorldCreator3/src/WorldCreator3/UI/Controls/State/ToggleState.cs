/*
 * Binds a control's boolean data to a switch: the child named TrueControl is enabled while the
 * value is true, and the child named FalseControl is enabled while it is false. A mouse press on
 * the bound control flips the value and writes it back as a recorded action. Setting a name
 * property calls Refresh, which looks up the three named children again and re-reads the data.
 * OnToggle reports the value after each read or flip.
 */
using System;
using System.Numerics;
using Annotations;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls.State
{
	[LabelAttribute("toggle")]
	public class ToggleState : ControlState
	{
		private string clickAreaName;
		private string trueName;
		private string falseName;

		private Control clickAreaControl;
		private Control trueControl;
		private Control falseControl;

		private bool value;

		public event Action<bool> OnToggle;

		[UIEditorAttributeString]
		public string ClickAreaControl
		{
			get => clickAreaName;
			set
			{
				clickAreaName = value;
				Refresh();
			}
		}

		[UIEditorAttributeString]
		public string TrueControl
		{
			get => trueName;
			set
			{
				trueName = value;
				Refresh();
			}
		}
		[UIEditorAttributeString]
		public string FalseControl
		{
			get => falseName;
			set
			{
				falseName = value;
				Refresh();
			}
		}

		public override void SetControl(Control control)
		{
			// Rebinding the same control is a no-op, so the mouse handler is not attached twice.
			if (this.control == control) return;

			this.control = control;
			if (this.control != null) this.control.OnMouseDown += Toggle;
			Refresh();
		}
		public override void Refresh()
		{
			Release();

			clickAreaControl = control?.FindControl(c => c.Name == clickAreaName, true, true);
			trueControl = control?.FindControl(c => c.Name == trueName, true, true);
			falseControl = control?.FindControl(c => c.Name == falseName, true, true);

			UpdateUI();
		}
		public override void Release()
		{
		}

		public override void UpdateUI()
		{
			var controlValue = control?.GetFirstDataFunction(true)?.GetData();
			// If the data is missing or not a bool, the last known value is kept.
			if (controlValue is bool boolValue)
			{
				value = boolValue;
			}

			if (trueControl != null) trueControl.Enabled = value;
			if (falseControl != null) falseControl.Enabled = !value;

			OnToggle?.Invoke(value);
		}
		public override void UpdateData(bool recordAction)
		{
			// Writes the value and updates which child is shown, but does not raise OnToggle.
			// Toggle raises it itself.
			control?.GetFirstDataFunction(true)?.SetData(value, recordAction);
			if (trueControl != null) trueControl.Enabled = value;
			if (falseControl != null) falseControl.Enabled = !value;
		}

		private void Toggle(Control c, InputEvent e)
		{
			// With a named click area, only a press inside its bounds flips the value.
			if (clickAreaControl != null && !clickAreaControl.GlobalBounds.Contains(e.MousePosition)) return;
			// Flips the value and writes it with recording on, so each click can be undone.
			value = !value;
			UpdateData(true);
			OnToggle?.Invoke(value);
		}

		#region Lifecycle
		public ToggleState() : base()
		{
			value = false;
		}
		#endregion Lifecycle
	}
}
