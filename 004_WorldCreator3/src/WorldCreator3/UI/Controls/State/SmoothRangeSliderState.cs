/*
 * Drives a compound range slider with four handles (smooth left, left, right, smooth right) whose
 * positions are kept as 0-to-1 fractions of the Min..Max bounds and converted to and from the
 * real-unit SmoothRangeF held by the host control's first data function. SetControl attaches the
 * host once; Refresh then finds the named child parts, wires their drag handlers and loads the
 * data through UpdateUI. Dragging a knob, a connecting line or a value label changes the shared
 * normalized value, after which RefreshValues lays the parts out, writes the data back and updates
 * the label texts. Scrolling during a knob or line drag changes how far a drag moves the handles.
 */
using System;
using TextConverterRangeEditors;
using Dispatch;
using Annotations;
using WorldCreator3.Core.Types;
using System.Globalization;
using System.Numerics;
using Strings2;

namespace WorldCreator3.UI.Controls.State;

/// <summary>
/// State object for a "smoothrangeslider" control; it does no drawing itself and only moves and
/// relabels child controls found by name.
/// </summary>
[Label("smoothrangeslider")]
public class SmoothRangeSliderState : ControlState
{
	/// <summary>
	/// Names of the child controls to look up in Refresh; each property setter below stores one and
	/// re-runs Refresh so the binding follows the new name.
	/// </summary>
	private string smoothKnobLeftName;

	private string smoothKnobRightName;

	private string smoothLineLeftName;

	private string smoothLineRightName;

	private string knobLeftName;

	private string knobRightName;

	private string lineActiveName;

	private string lineName;

	private string leftValueName;

	private string rightValueName;

	private string minValueName;

	private string maxValueName;

	private string minSmoothValueName;

	private string maxSmoothValueName;

	/// <summary>
	/// Bounds of the data in real units; value holds positions relative to them.
	/// </summary>
	private float min;

	private float max;

	/// <summary>
	/// Normalized positions in 0..1, where 0 maps to min and 1 to max; SetMin and its siblings keep
	/// MinSmooth &lt;= Min &lt;= Max &lt;= MaxSmooth.
	/// </summary>
	private SmoothRangeF value;

	private float dragStart;

	/// <summary>
	/// Child controls resolved by Refresh; any of them may be null when no child has the configured
	/// name.
	/// </summary>
	private Control smoothLeftKnob;

	private Control smoothRightKnob;

	private Control smoothLineLeft;

	private Control smoothLineRight;

	private Control leftKnob;

	private Control rightKnob;

	private Control knobLine;

	private Control knobLineActive;

	private Control minValueLabel;

	private Control maxValueLabel;

	private Control minSmoothValueLabel;

	private Control maxSmoothValueLabel;

	private Control leftValueLabel;

	private Control rightValueLabel;

	/// <summary>
	/// Cursor position saved when a value-label drag starts; LabelOnDragging measures from it and
	/// moves the cursor back to it on every move.
	/// </summary>
	private Vector2 dragStartCursorPos;

	/// <summary>
	/// Fraction of the full track that the handles move when the mouse travels the track's whole
	/// width; set from scrollVal by UpdateScrollMul and zero until that first runs.
	/// </summary>
	private float changeMultiplier;

	/// <summary>
	/// Exponent for changeMultiplier, kept in 0..4 by Scroll.
	/// </summary>
	private float scrollVal;

	[FloatRangeEditor(float.MinValue, float.MaxValue, null)]
	public float Min
	{
		get
		{
			return min;
		}
		// Because value stays normalized, repositioning with the new bound makes RefreshValues
		// denormalize against it and write rescaled data. Example: bounds 0..10 with Min at 0.5
		// store 5; raising Max to 20 stores 10.
		set
		{
			if (min != value)
			{
				min = value;
				UpdatePositions(recordAction: false);
				UpdateTexts();
			}
		}
	}

	[FloatRangeEditor(float.MinValue, float.MaxValue, null)]
	public float Max
	{
		get
		{
			return max;
		}
		set
		{
			if (max != value)
			{
				max = value;
				UpdatePositions(recordAction: false);
				UpdateTexts();
			}
		}
	}

	[UIEditorAttributeString("SmoothLeftKnobControl")]
	public string SmoothLeftKnobControl
	{
		get
		{
			return smoothKnobLeftName;
		}
		// Re-runs Refresh, which releases the old parts and binds the control with this name.
		set
		{
			if (smoothKnobLeftName != value)
			{
				smoothKnobLeftName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("SmoothRightKnobControl")]
	public string SmoothRightKnobControl
	{
		get
		{
			return smoothKnobRightName;
		}
		set
		{
			if (smoothKnobRightName != value)
			{
				smoothKnobRightName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("SmoothLineLeftControl")]
	public string SmoothLineLeftControl
	{
		get
		{
			return smoothLineLeftName;
		}
		set
		{
			if (smoothLineLeftName != value)
			{
				smoothLineLeftName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("SmoothLineRightControl")]
	public string SmoothLineRightControl
	{
		get
		{
			return smoothLineRightName;
		}
		set
		{
			if (smoothLineRightName != value)
			{
				smoothLineRightName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("LeftKnobControl")]
	public string LeftKnobControl
	{
		get
		{
			return knobLeftName;
		}
		set
		{
			if (knobLeftName != value)
			{
				knobLeftName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("RightKnobControl")]
	public string RightKnobControl
	{
		get
		{
			return knobRightName;
		}
		set
		{
			if (knobRightName != value)
			{
				knobRightName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("LineControl")]
	public string LineControl
	{
		get
		{
			return lineName;
		}
		set
		{
			if (lineName != value)
			{
				lineName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("LineActiveControl")]
	public string LineActiveControl
	{
		get
		{
			return lineActiveName;
		}
		set
		{
			if (lineActiveName != value)
			{
				lineActiveName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("LeftValueControl")]
	public string LeftValueControl
	{
		get
		{
			return leftValueName;
		}
		set
		{
			if (leftValueName != value)
			{
				leftValueName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("RightValueControl")]
	public string RightValueControl
	{
		get
		{
			return rightValueName;
		}
		set
		{
			if (rightValueName != value)
			{
				rightValueName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("MinValueControl")]
	public string MinValueControl
	{
		get
		{
			return minValueName;
		}
		set
		{
			if (minValueName != value)
			{
				minValueName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("MaxValueControl")]
	public string MaxValueControl
	{
		get
		{
			return maxValueName;
		}
		set
		{
			if (maxValueName != value)
			{
				maxValueName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("MinSmoothValueControl")]
	public string MinSmoothValueControl
	{
		get
		{
			return minSmoothValueName;
		}
		set
		{
			if (minSmoothValueName != value)
			{
				minSmoothValueName = value;
				Refresh();
			}
		}
	}

	[UIEditorAttributeString("MaxSmoothValueControl")]
	public string MaxSmoothValueControl
	{
		get
		{
			return maxSmoothValueName;
		}
		set
		{
			if (maxSmoothValueName != value)
			{
				maxSmoothValueName = value;
				Refresh();
			}
		}
	}

	/// <summary>Set the control that will be controlled by this state.</summary>
	/// <notes>Can only be executed once.</notes>
	public override void SetControl(Control control)
	{
		if (this.control == control)
		{
			return;
		}
		if (this.control != null)
		{
			throw new NotSupportedException();
		}
		this.control = control;
		// A size change alters the track width, so knob margins and line widths are recomputed
		// without recording.
		this.control.OnSizeChanged += delegate
		{
			UpdatePositions(recordAction: false);
		};
		this.control.OnScroll += Scroll;
		// Computes changeMultiplier before Refresh so drags started right after binding already
		// have a nonzero step.
		UpdateScrollMul();
		Refresh();
	}

	private void UpdateScrollMul()
	{
		changeMultiplier = 1f / MathF.Pow(10f, scrollVal);
	}

	private void Scroll(Control arg1, InputEvent arg2)
	{
		// Acts only while one of the four knobs or the track line is being dragged; other scrolls
		// are left unused for the host.
		if (!(leftKnob?.IsDragged != true && smoothLeftKnob?.IsDragged != true && rightKnob?.IsDragged != true && smoothRightKnob?.IsDragged != true) || knobLine?.IsDragged == true)
		{
			arg2.Use();
			// Scrolling up lowers scrollVal and so raises the step. Example: one notch from 2
			// gives 1.75, so changeMultiplier goes from 0.01 to about 0.0178.
			scrollVal -= arg2.Scroll * 0.25f;
			scrollVal = FloatExtensions.Clamp(scrollVal, 0f, 4f);
			UpdateScrollMul();
		}
	}

	/// <summary>Refreshes the control.</summary>
	public override void Refresh()
	{
		// Unhooks handlers from the parts found last time so a repeated Refresh does not attach
		// them twice.
		Release();
		leftKnob = control?.FindControl((Control c) => c.Name == LeftKnobControl, true, true);
		rightKnob = control?.FindControl((Control c) => c.Name == RightKnobControl, true, true);
		knobLine = control?.FindControl((Control c) => c.Name == LineControl, true, true);
		knobLineActive = control?.FindControl((Control c) => c.Name == LineActiveControl, true, true);
		minValueLabel = control?.FindControl((Control c) => c.Name == MinValueControl, true, true);
		maxValueLabel = control?.FindControl((Control c) => c.Name == MaxValueControl, true, true);
		leftValueLabel = control?.FindControl((Control c) => c.Name == LeftValueControl, true, true);
		rightValueLabel = control?.FindControl((Control c) => c.Name == RightValueControl, true, true);
		minSmoothValueLabel = control?.FindControl((Control c) => c.Name == MinSmoothValueControl, true, true);
		maxSmoothValueLabel = control?.FindControl((Control c) => c.Name == MaxSmoothValueControl, true, true);
		smoothLeftKnob = control?.FindControl((Control c) => c.Name == SmoothLeftKnobControl, true, true);
		smoothRightKnob = control?.FindControl((Control c) => c.Name == SmoothRightKnobControl, true, true);
		smoothLineLeft = control?.FindControl((Control c) => c.Name == smoothLineLeftName, true, true);
		smoothLineRight = control?.FindControl((Control c) => c.Name == smoothLineRightName, true, true);
		// Without all eight sliding parts nothing is wired and the custom bounds and data are not
		// loaded; the labels found above stay assigned but their texts are not updated here.
		if (knobLine == null || knobLineActive == null || leftKnob == null || rightKnob == null || smoothLeftKnob == null || smoothRightKnob == null || smoothLineLeft == null || smoothLineRight == null)
		{
			return;
		}
		if (leftKnob != null)
		{
			leftKnob.OnDragStart += LeftKnobOnDragStart;
			leftKnob.OnDragEnd += KnobDragEnd;
			leftKnob.DragEnabled = true;
			leftKnob.Selectable = true;
		}
		if (rightKnob != null)
		{
			rightKnob.OnDragStart += RightKnobOnDragStart;
			rightKnob.OnDragEnd += KnobDragEnd;
			rightKnob.DragEnabled = true;
			rightKnob.Selectable = true;
		}
		if (knobLineActive != null)
		{
			knobLineActive.OnDragStart += KnobLineOnDragStart;
			knobLineActive.OnDragEnd += KnobDragEnd;
			knobLineActive.DragEnabled = true;
			knobLineActive.Selectable = true;
			knobLineActive.HorizontalLayoutMode = LayoutMode.Absolute;
		}
		if (smoothLineLeft != null)
		{
			smoothLineLeft.OnDragStart += SmoothLineLeftOnDragStart;
			smoothLineLeft.OnDragEnd += KnobDragEnd;
			smoothLineLeft.DragEnabled = true;
			smoothLineLeft.Selectable = true;
			smoothLineLeft.HorizontalLayoutMode = LayoutMode.Absolute;
		}
		if (smoothLineRight != null)
		{
			smoothLineRight.OnDragStart += SmoothLineRightOnDragStart;
			smoothLineRight.OnDragEnd += KnobDragEnd;
			smoothLineRight.DragEnabled = true;
			smoothLineRight.Selectable = true;
			smoothLineRight.HorizontalLayoutMode = LayoutMode.Absolute;
		}
		if (smoothLeftKnob != null)
		{
			smoothLeftKnob.OnDragStart += SmoothLeftKnobOnDragStart;
			smoothLeftKnob.OnDragEnd += KnobDragEnd;
			smoothLeftKnob.DragEnabled = true;
			smoothLeftKnob.Selectable = true;
		}
		if (smoothRightKnob != null)
		{
			smoothRightKnob.OnDragStart += SmoothRightKnobOnDragStart;
			smoothRightKnob.OnDragEnd += KnobDragEnd;
			smoothRightKnob.DragEnabled = true;
			smoothRightKnob.Selectable = true;
		}
		if (leftValueLabel != null && rightValueLabel != null && minSmoothValueLabel != null && maxSmoothValueLabel != null)
		{
			leftValueLabel.OnDragStart += LabelOnDragStart;
			rightValueLabel.OnDragStart += LabelOnDragStart;
			minSmoothValueLabel.OnDragStart += LabelOnDragStart;
			maxSmoothValueLabel.OnDragStart += LabelOnDragStart;
			leftValueLabel.OnDragEnd += LabelOnDragEnd;
			rightValueLabel.OnDragEnd += LabelOnDragEnd;
			minSmoothValueLabel.OnDragEnd += LabelOnDragEnd;
			maxSmoothValueLabel.OnDragEnd += LabelOnDragEnd;
			leftValueLabel.OnDragging += LabelOnDragging;
			rightValueLabel.OnDragging += LabelOnDragging;
			minSmoothValueLabel.OnDragging += LabelOnDragging;
			maxSmoothValueLabel.OnDragging += LabelOnDragging;
			leftValueLabel.DragEnabled = true;
			rightValueLabel.DragEnabled = true;
			minSmoothValueLabel.DragEnabled = true;
			maxSmoothValueLabel.DragEnabled = true;
			leftValueLabel.Selectable = true;
			rightValueLabel.Selectable = true;
			minSmoothValueLabel.Selectable = true;
			maxSmoothValueLabel.Selectable = true;
			leftValueLabel.IgnoreInsideParent = true;
			rightValueLabel.IgnoreInsideParent = true;
			minSmoothValueLabel.IgnoreInsideParent = true;
			maxSmoothValueLabel.IgnoreInsideParent = true;
		}
		// A float custom property on the host overrides min, and the next one max; they are
		// written to the fields directly, skipping the setters, and UpdateUI below applies them.
		object customProperty = control?.GetCustomProperty(StringLookup.Decode2(197116309 ^ 197128773), true);
		if (customProperty is float num)
		{
			min = num;
		}
		customProperty = control?.GetCustomProperty(StringLookup.Decode2(1273956233 ^ 1273967699), true);
		if (customProperty is float num2)
		{
			max = num2;
		}
		UpdateUI();
	}

	private void KnobDragEnd(Control arg1, InputEvent arg2)
	{
		// Writes the final position with recordAction true, while every move during the drag wrote
		// with recordAction false.
		UpdateData(recordAction: true);
		WorldCreator.UIManager.EndInvisibleMouseDrag();
		// Ends the hidden-cursor drag and puts the system cursor at the centre of the dragged
		// part.
		WorldCreator.UIManager.SetSystemMousePosition(arg1.GlobalBounds.Center);
	}

	private void LabelOnDragEnd(Control arg1, InputEvent arg2)
	{
		WorldCreator.ShowCursor = true;
		UpdateData(recordAction: true);
	}

	private void LabelOnDragging(Control arg1, InputEvent arg2)
	{
		// Horizontal pixels moved since the last event; resetting the cursor to the saved point
		// lets the drag continue without the cursor reaching a screen edge.
		float num = WorldCreator.CursorPosition.X - dragStartCursorPos.X;
		WorldCreator.CursorPosition = dragStartCursorPos;
		// The step per pixel is a power of ten near a thousandth of the range, divided by the
		// range to get normalized units. Example: min 0, max 100 gives Log10(1e6) = 6, so
		// 1e6/1e4*0.001 = 0.1 real units per pixel, or 0.001 normalized.
		float val = FloatExtensions.RoundInt(MathF.Log10((max - min) * 10000f));
		float num2 = MathF.Pow(10f, val) / 10000f * 0.001f;
		num2 /= max - min;
		num2 *= num;
		if (arg1 == leftValueLabel)
		{
			SetMin(value.Min + num2);
		}
		else if (arg1 == rightValueLabel)
		{
			SetMax(value.Max + num2);
		}
		else if (arg1 == minSmoothValueLabel)
		{
			SetMinSmooth(value.MinSmooth + num2);
		}
		else if (arg1 == maxSmoothValueLabel)
		{
			SetMaxSmooth(value.MaxSmooth + num2);
		}
		// The Set methods do not clamp here; UpdateData saturates each of the four values into
		// 0..1 before writing, and UpdateUI then reloads the written data.
		UpdateData(recordAction: false);
		UpdateUI();
	}

	private void LabelOnDragStart(Control arg1, InputEvent arg2)
	{
		// The cursor stays hidden until LabelOnDragEnd shows it again.
		WorldCreator.ShowCursor = false;
		dragStartCursorPos = WorldCreator.CursorPosition;
	}

	/// <summary>Releases its resources by clearing event dependencies.</summary>
	public override void Release()
	{
		// Each knob and line is unhooked and cleared on its own; the four value labels are
		// unhooked only when all are present, matching how Refresh hooked them, and their fields
		// are left for Refresh to reassign.
		if (leftKnob != null)
		{
			leftKnob.OnDragStart -= LeftKnobOnDragStart;
			leftKnob.OnDragEnd -= KnobDragEnd;
			leftKnob = null;
		}
		if (rightKnob != null)
		{
			rightKnob.OnDragStart -= RightKnobOnDragStart;
			rightKnob.OnDragEnd -= KnobDragEnd;
			rightKnob = null;
		}
		if (knobLineActive != null)
		{
			knobLineActive.OnDragStart -= KnobLineOnDragStart;
			knobLineActive.OnDragEnd -= KnobDragEnd;
			knobLineActive = null;
		}
		if (smoothLineRight != null)
		{
			smoothLineRight.OnDragStart -= SmoothLineRightOnDragStart;
			smoothLineRight.OnDragEnd -= KnobDragEnd;
			smoothLineRight = null;
		}
		if (smoothLineLeft != null)
		{
			smoothLineLeft.OnDragStart -= SmoothLineLeftOnDragStart;
			smoothLineLeft.OnDragEnd -= KnobDragEnd;
			smoothLineLeft = null;
		}
		if (smoothLeftKnob != null)
		{
			smoothLeftKnob.OnDragStart -= SmoothLeftKnobOnDragStart;
			smoothLeftKnob.OnDragEnd -= KnobDragEnd;
			smoothLeftKnob = null;
		}
		if (smoothRightKnob != null)
		{
			smoothRightKnob.OnDragStart -= SmoothRightKnobOnDragStart;
			smoothRightKnob.OnDragEnd -= KnobDragEnd;
			smoothRightKnob = null;
		}
		if (leftValueLabel != null && rightValueLabel != null && minSmoothValueLabel != null && maxSmoothValueLabel != null)
		{
			leftValueLabel.OnDragStart -= LabelOnDragStart;
			rightValueLabel.OnDragStart -= LabelOnDragStart;
			minSmoothValueLabel.OnDragStart -= LabelOnDragStart;
			maxSmoothValueLabel.OnDragStart -= LabelOnDragStart;
			leftValueLabel.OnDragEnd -= LabelOnDragEnd;
			rightValueLabel.OnDragEnd -= LabelOnDragEnd;
			minSmoothValueLabel.OnDragEnd -= LabelOnDragEnd;
			maxSmoothValueLabel.OnDragEnd -= LabelOnDragEnd;
			leftValueLabel.OnDragging -= LabelOnDragging;
			rightValueLabel.OnDragging -= LabelOnDragging;
			minSmoothValueLabel.OnDragging -= LabelOnDragging;
			maxSmoothValueLabel.OnDragging -= LabelOnDragging;
		}
	}

	/// <summary>Updates the UI from the data.</summary>
	public override void UpdateUI()
	{
		// Data of any other type keeps the previous value; a SmoothRangeF is normalized and
		// clamped to 0..1.
		object data = control?.GetFirstDataFunction(true)?.GetData();
		if (data is SmoothRangeF range)
		{
			value = Normalize(range);
		}
		// RefreshValues ends in UpdateData, so loading also writes the clamped value back, without
		// recording.
		UpdatePositions(recordAction: false);
		UpdateTexts();
	}

	/// <summary>Writes the value back into the data</summary>
	public override void UpdateData(bool recordAction)
	{
		// Each value is clamped to 0..1 on its own; ordering between them is kept only by the Set
		// methods and drag handlers.
		value.Min = FloatExtensions.Saturate(value.Min);
		value.Max = FloatExtensions.Saturate(value.Max);
		value.MinSmooth = FloatExtensions.Saturate(value.MinSmooth);
		value.MaxSmooth = FloatExtensions.Saturate(value.MaxSmooth);
		control?.GetFirstDataFunction(true)?.SetData(Denormalize(value), recordAction, null);
	}

	private SmoothRangeF Normalize(SmoothRangeF range)
	{
		// Maps real units to fractions of Max - Min and clamps them. Example: bounds 0..10 and
		// range.Min 2.5 give 0.25. The bounds must differ, since num is the divisor.
		float num = Max - Min;
		return new SmoothRangeF((range.Min - Min) / num, (range.Max - Min) / num, (range.MinSmooth - Min) / num, (range.MaxSmooth - Min) / num).Clamp(0f, 1f);
	}

	private SmoothRangeF Denormalize(SmoothRangeF range)
	{
		// Inverse of Normalize without clamping. Example: bounds 0..10 and 0.25 give 2.5.
		float num = Max - Min;
		return new SmoothRangeF(range.Min * num + Min, range.Max * num + Min, range.MinSmooth * num + Min, range.MaxSmooth * num + Min);
	}

	/// <summary>
	/// Each of these four setters pushes the neighbouring values along to keep MinSmooth &lt;= Min
	/// &lt;= Max &lt;= MaxSmooth. The recursion ends because a pushed neighbour gets exactly v,
	/// which meets its own comparison with equality.
	/// </summary>
	private void SetMinSmooth(float v)
	{
		value.MinSmooth = v;
		if (v > value.Min)
		{
			SetMin(v);
		}
	}

	/// <summary>
	/// Example: from (MinSmooth 0.1, Min 0.2, Max 0.5, MaxSmooth 0.6), SetMin(0.7) pushes Max and
	/// then MaxSmooth to 0.7, giving (0.1, 0.7, 0.7, 0.7).
	/// </summary>
	private void SetMin(float v)
	{
		value.Min = v;
		if (v < value.MinSmooth)
		{
			SetMinSmooth(v);
		}
		if (v > value.Max)
		{
			SetMax(v);
		}
	}

	private void SetMax(float v)
	{
		value.Max = v;
		if (v < value.Min)
		{
			SetMin(v);
		}
		if (v > value.MaxSmooth)
		{
			SetMaxSmooth(v);
		}
	}

	private void SetMaxSmooth(float v)
	{
		value.MaxSmooth = v;
		if (v < value.Max)
		{
			SetMax(v);
		}
	}

	private void SmoothLeftKnobOnDragStart(Control arg1, InputEvent arg2)
	{
		// dragStart stores the grab offset inside the part; the movement itself arrives as deltas
		// through the invisible mouse drag callback.
		dragStart = arg2.MousePosition.X - smoothLeftKnob.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(SmoothLeftKnobOnDragging);
	}

	private void SmoothLeftKnobOnDragging(Vector2 delta)
	{
		// Converts the pixel delta to a track fraction scaled by changeMultiplier. Example: track
		// 200 px, delta 20 px, multiplier 0.01 gives 0.001. The result is saturated before the
		// push so it stays in 0..1.
		float num = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		SetMinSmooth(FloatExtensions.Saturate(value.MinSmooth + num));
		RefreshValues(recordAction: false);
	}

	private void SmoothRightKnobOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - smoothRightKnob.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(SmoothRightKnobOnDragging);
	}

	private void SmoothRightKnobOnDragging(Vector2 delta)
	{
		float num2 = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		SetMaxSmooth(FloatExtensions.Saturate(value.MaxSmooth + num2));
		RefreshValues(recordAction: false);
	}

	private void LeftKnobOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - leftKnob.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(LeftKnobOnDragging);
	}

	private void LeftKnobOnDragging(Vector2 delta)
	{
		float num = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		SetMin(FloatExtensions.Saturate(value.Min + num));
		RefreshValues(recordAction: false);
	}

	private void RightKnobOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - rightKnob.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(RightKnobOnDragging);
	}

	private void RightKnobOnDragging(Vector2 delta)
	{
		float num = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		SetMax(FloatExtensions.Saturate(value.Max + num));
		RefreshValues(recordAction: false);
	}

	private void SmoothLineLeftOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - smoothLineLeft.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(SmoothLineLeftOnDragging);
	}

	private void SmoothLineLeftOnDragging(Vector2 delta)
	{
		// Moves Min and MinSmooth together, keeping the gap between them. Example: with Min 0.8,
		// Max 0.9 and a step of 0.15, the step is cut to 0.1 so Min stops at Max.
		float num = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		float num2 = value.Min + num;
		if (num2 > value.Max)
		{
			num -= num2 - value.Max;
		}
		// The second limit keeps MinSmooth at or above 0; when both limits apply, this one decides
		// the final step.
		float num3 = value.MinSmooth + num;
		if (num3 < 0f)
		{
			num -= num3;
		}
		value.Min += num;
		value.MinSmooth += num;
		RefreshValues(recordAction: false);
	}

	private void SmoothLineRightOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - smoothLineRight.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(SmoothLineRightOnDragging);
	}

	private void SmoothLineRightOnDragging(Vector2 delta)
	{
		// Moves Max and MaxSmooth together: the step is cut so MaxSmooth stays at or below 1, then
		// raised back if Max would drop below Min.
		float num = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		float num2 = value.MaxSmooth + num;
		if (num2 > 1f)
		{
			num -= num2 - 1f;
		}
		float num3 = value.Max + num;
		if (num3 < value.Min)
		{
			num += value.Min - num3;
		}
		value.Max += num;
		value.MaxSmooth += num;
		RefreshValues(recordAction: false);
	}

	private void KnobLineOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - knobLineActive.GlobalBounds.Left;
		WorldCreator.UIManager.StartInvisibleMouseDrag(KnobLineOnDragging);
	}

	private void KnobLineOnDragging(Vector2 delta)
	{
		// Moves all four values by one step so the widths between them stay the same; the step is
		// cut so MaxSmooth stays at or below 1 and MinSmooth at or above 0.
		float num = delta.X / knobLine.GlobalBounds.Width * changeMultiplier;
		float num2 = value.MaxSmooth + num;
		if (num2 > 1f)
		{
			num -= num2 - 1f;
		}
		float num3 = value.MinSmooth + num;
		if (num3 < 0f)
		{
			num -= num3;
		}
		value.MinSmooth += num;
		value.Min += num;
		value.Max += num;
		value.MaxSmooth += num;
		RefreshValues(recordAction: false);
	}

	private void RefreshValues(bool recordAction)
	{
		// Layout needs all eight sliding parts; with any missing, nothing is moved, written or
		// relabeled.
		if (leftKnob == null || rightKnob == null || knobLine == null || knobLineActive == null || smoothLeftKnob == null || smoothRightKnob == null || smoothLineLeft == null || smoothLineRight == null)
		{
			return;
		}
		float width = knobLine.GlobalBounds.Width;
		float width2 = smoothLeftKnob.GlobalBounds.Width;
		float width3 = leftKnob.GlobalBounds.Width;
		float width4 = rightKnob.GlobalBounds.Width;
		float width5 = smoothRightKnob.GlobalBounds.Width;
		// Usable travel is the track width minus all four knob widths, and each knob is offset by
		// the widths of the knobs to its left, so knobs never overlap. Example: track 200 px with
		// 10 px knobs gives 160; MinSmooth 0.25 sets margin 40 and Min 0.5 sets margin 90.
		float num = width - (width2 + width3 + width4 + width5);
		smoothLeftKnob.Margin = new Margin(value.MinSmooth * num, 0f, 0f, 0f);
		leftKnob.Margin = new Margin(value.Min * num + width2, 0f, 0f, 0f);
		rightKnob.Margin = new Margin(value.Max * num + width2 + width3, 0f, 0f, 0f);
		smoothRightKnob.Margin = new Margin(value.MaxSmooth * num + width2 + width3 + width4, 0f, 0f, 0f);
		// The lines are placed after the knobs, from the knobs' global bounds, so that each spans
		// the gap between two knobs, with margins measured from the track's left edge.
		float left = knobLine.GlobalBounds.Left;
		knobLineActive.Margin = new Margin(leftKnob.GlobalBounds.Right - left, 0f, 0f, 0f);
		knobLineActive.AbsoluteWidth = rightKnob.GlobalBounds.Left - leftKnob.GlobalBounds.Right;
		smoothLineLeft.Margin = new Margin(smoothLeftKnob.GlobalBounds.Right - left, 0f, 0f, 0f);
		smoothLineLeft.AbsoluteWidth = leftKnob.GlobalBounds.Left - smoothLeftKnob.GlobalBounds.Right;
		smoothLineRight.Margin = new Margin(rightKnob.GlobalBounds.Right - left, 0f, 0f, 0f);
		smoothLineRight.AbsoluteWidth = smoothRightKnob.GlobalBounds.Left - rightKnob.GlobalBounds.Right;
		// Every layout pass also writes the data, so dragging updates the bound value on every
		// move.
		UpdateData(recordAction);
		UpdateTexts();
	}

	private void UpdateTexts()
	{
		// The min and max labels show the bounds, while the other four show denormalized values;
		// InvariantCulture fixes the decimal separator whatever the user's locale.
		SmoothRangeF range = Denormalize(value);
		if (minValueLabel != null)
		{
			minValueLabel.Text = min.ToString(StringLookup.Decode2(2134468170 ^ 2134463838), CultureInfo.InvariantCulture);
		}
		if (maxValueLabel != null)
		{
			maxValueLabel.Text = max.ToString(StringLookup.Decode2(-934354036 ^ -934358888), CultureInfo.InvariantCulture);
		}
		if (leftValueLabel != null)
		{
			leftValueLabel.Text = range.Min.ToString(StringLookup.Decode2(1068750328 ^ 1068754668), CultureInfo.InvariantCulture);
		}
		if (rightValueLabel != null)
		{
			rightValueLabel.Text = range.Max.ToString(StringLookup.Decode2(-28956166 ^ -28960018), CultureInfo.InvariantCulture);
		}
		if (minSmoothValueLabel != null)
		{
			minSmoothValueLabel.Text = range.MinSmooth.ToString(StringLookup.Decode2(-250232721 ^ -250219653), CultureInfo.InvariantCulture);
		}
		if (maxSmoothValueLabel != null)
		{
			maxSmoothValueLabel.Text = range.MaxSmooth.ToString(StringLookup.Decode2(1151221781 ^ 1151234817), CultureInfo.InvariantCulture);
		}
	}

	private void UpdatePositions(bool recordAction)
	{
		// Kept as the single entry used by the bound setters, size changes and UpdateUI.
		RefreshValues(recordAction);
	}

	/// <summary>
	/// Default bounds 0..1 and scrollVal 2, which gives a changeMultiplier of 0.01 once SetControl
	/// runs.
	/// </summary>
	public SmoothRangeSliderState()
	{
		min = 0f;
		max = 1f;
		scrollVal = 2f;
	}
}
