/*
 * Runs a two-knob range slider that edits a RangeF stored through the control's first data
 * function. Refresh looks up the knobs, lines and labels by name inside the attached control and
 * hooks their drag events. The range is kept in the field value as fractions of Min..Max, so data
 * is converted in UpdateUI and converted back in UpdateData. Drags arrive as invisible-mouse
 * deltas scaled by a step multiplier that the scroll wheel changes while dragging; RefreshValues
 * then places the knobs through their margins and updates the labels.
 */
using System;
using System.Globalization;
using System.Numerics;
using Annotations;
using SkiaSharp;
using TextConverterRangeEditors;
using WorldCreator3.Core.Types;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State;

[LabelAttribute("rangeslider")]
public class RangeSliderState : ControlState
{
	private string knobLeftName;
	private string knobRightName;
	private string lineActiveName;
	private string lineName;
	private string leftValueName;
	private string rightValueName;
	private string minValueName;
	private string maxValueName;

	private float min;
	[FloatRangeEditor(float.MinValue, float.MaxValue, null)]
	public float Min
	{
		get => min;
		set
		{
			// Setting Min or Max only re-lays out and relabels the current normalized value; it
			// does not write data, so the stored range is reinterpreted against the new bounds the
			// next time UpdateData runs.
			if (Min == value) return;

			min = value;
			UpdatePositions(false);
			UpdateTexts();
		}
	}

	private float max;
	[FloatRangeEditor(float.MinValue, float.MaxValue, null)]
	public float Max
	{
		get => max;
		set
		{
			if (Max == value) return;

			max = value;
			UpdatePositions(false);
			UpdateTexts();
		}
	}

	[UIEditorAttributeString(null)]
	public string LeftKnobControl
	{
		get => knobLeftName;
		set
		{
			if (knobLeftName == value) return;
			knobLeftName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string RightKnobControl
	{
		get => knobRightName;
		set
		{
			if (knobRightName == value) return;
			knobRightName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string LineControl
	{
		get => lineName;
		set
		{
			if (lineName == value) return;
			lineName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string LineActiveControl
	{
		get => lineActiveName;
		set
		{
			if (lineActiveName == value) return;
			lineActiveName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string LeftValueControl
	{
		get => leftValueName;
		set
		{
			if (leftValueName == value) return;
			leftValueName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string RightValueControl
	{
		get => rightValueName;
		set
		{
			if (rightValueName == value) return;
			rightValueName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string MinValueControl
	{
		get => minValueName;
		set
		{
			if (minValueName == value) return;
			minValueName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string MaxValueControl
	{
		get => maxValueName;
		set
		{
			if (maxValueName == value) return;
			maxValueName = value;
			Refresh();
		}
	}

	/// <summary>
	/// Normalized range: 0 means Min and 1 means Max; SetMin and SetMax keep Min &lt;= Max.
	/// </summary>
	private RangeF value;
	private float dragStart;
	private float mouseStart;
	private float changeMultiplier;
	private int scrollVal;
	private Control leftKnob;
	private Control rightKnob;
	private Control knobLine;
	private Control knobLineActive;
	private Control leftValueLabel;
	private Control rightValueLabel;

	/// <summary>
	/// Drag speed factors indexed by scrollVal; a mouse delta is multiplied by the selected entry.
	/// </summary>
	private static readonly float[] stepSizes = { 1, 0.1f, 0.05f, 0.01f, 0.005f, 0.001f, 0.0005f, 0.00001f };

	public RangeSliderState()
	{
		min = 0;
		max = 1;
		// Starts at index 1, so drags move at 0.1 of the raw mouse speed until the wheel changes
		// it.
		scrollVal = 1;
	}

	public override void SetControl(Control control)
	{
		//already set => ignore
		if (this.control == control) return;

		//trying to set control to different one
		if (this.control != null) throw new NotSupportedException();

		//store control
		this.control = control;
		// A size change only re-lays out the knobs and never writes data.
		this.control.OnSizeChanged += _ => UpdatePositions(false);
		this.control.OnScroll += Scroll;
		this.control.OnAfterRenderAll += AfterRender;

		// The multiplier must be set before Refresh can enable any drag.
		UpdateScrollMul();
		Refresh();
	}

	private void AfterRender(UIRenderInfo arg1, Control arg2)
	{
		// The step bubble is drawn only while a knob or the active line is being dragged.
		if (knobLineActive == null || (leftKnob?.IsDragged != true && rightKnob?.IsDragged != true && !knobLineActive.IsDragged)) return;


		using var p = new SKPaint()
		{
			Typeface = WorldCreator.UIManager.GlobalTypeFace,
			TextSize = 13,
			TextAlign = SKTextAlign.Center,
			Color = SKColors.White,
			HintingLevel = SKPaintHinting.Full,
			SubpixelText = true,
			IsAntialias = true
		};

		var canvas = arg1.Canvas;

		try
		{
			canvas.Save();
			// The oversized clip lets the bubble above the line draw outside the control's own
			// clip; the Save in try and Restore in finally put the canvas state back.
			canvas.ClipRect(new SKRect(0, 0, 32000, 32000));

			//us the center of the active slider
			var rect = knobLineActive.GlobalBounds;
			var txt = changeMultiplier.ToString(CultureInfo.InvariantCulture);
			var textBounds = new SKRect();
			p.MeasureText(txt, ref textBounds);
			// Places the bubble centered over the active line with its bottom 5 px above the
			// line's top, then pads it 6 px sideways and 2 px vertically.
			textBounds.Location = new SKPoint(rect.Center.X - textBounds.Width * 0.5f, rect.Top - 5 - textBounds.Height);
			textBounds.Inflate(6f, 2f);

			//draw background
			p.Color = new SKColor(200, 200, 200);
			canvas.DrawRoundRect(new SKRoundRect(textBounds, 5), p);

			//draw text
			p.Color = new SKColor(0, 0, 0);
			// With center alignment, x is the text's center and y is its baseline, matching the
			// bubble's bottom edge.
			canvas.DrawText(txt, rect.Center.X, rect.Top - 5, p);
		}
		finally
		{
			canvas.Restore();
		}
	}

	private void UpdateScrollMul()
	{
		// Scroll input is applied only while dragging; scrolling up lowers scrollVal to a larger
		// step. Example: scrollVal 1, scroll +1 gives index 0 and multiplier 1. The index is
		// clamped to 0..7.
		changeMultiplier = stepSizes[scrollVal];
	}

	private void Scroll(Control arg1, InputEvent arg2)
	{
		//only change the step size while dragging
		if (leftKnob?.IsDragged != true && rightKnob?.IsDragged != true && knobLineActive?.IsDragged != true)
			return;

		//consume event
		arg2.Use();

		//update scroll value
		scrollVal -= (int)arg2.Scroll;

		//limit range
		scrollVal = scrollVal.Clamp(0, stepSizes.Length - 1);

		//update change multiplier
		UpdateScrollMul();
	}

	public override void Refresh()
	{
		// Release unhooks handlers from the previously found controls; without it, repeated
		// Refresh calls would attach the same handlers again.
		Release();
		leftKnob = control?.FindControl(c => c.Name == LeftKnobControl, true);
		rightKnob = control?.FindControl(c => c.Name == RightKnobControl, true);
		knobLine = control?.FindControl(c => c.Name == LineControl, true);
		knobLineActive = control?.FindControl(c => c.Name == LineActiveControl, true);
		leftValueLabel = control?.FindControl(c => c.Name == LeftValueControl, true);
		rightValueLabel = control?.FindControl(c => c.Name == RightValueControl, true);

		if (leftKnob != null)
		{
			leftKnob.OnDragStart += LeftKnobOnDragStart;
			leftKnob.OnDragEnd += KnobLineActiveOnDragEnd;
			leftKnob.DragEnabled = true;
			leftKnob.Selectable = true;
		}

		if (rightKnob != null)
		{
			rightKnob.OnDragStart += RightKnobOnDragStart;
			rightKnob.OnDragEnd += KnobLineActiveOnDragEnd;
			rightKnob.DragEnabled = true;
			rightKnob.Selectable = true;
		}

		if (knobLineActive != null)
		{
			knobLineActive.OnDragStart += KnobLineOnDragStart;
			knobLineActive.OnDragEnd += KnobLineActiveOnDragEnd;
			knobLineActive.DragEnabled = true;
			knobLineActive.Selectable = true;
			// Absolute layout lets the margin and AbsoluteWidth set in RefreshValues decide where
			// the active line sits and how wide it is.
			knobLineActive.HorizontalLayoutMode = LayoutMode.Absolute;
		}

		// Custom "min" and "max" properties override the bounds only when they are floats.
		if (control?.GetCustomProperty("min", true) is float a) Min = a;
		if (control?.GetCustomProperty("max", true) is float b) Max = b;

		UpdateUI();
	}

	public override void Release()
	{
		if (leftKnob != null)
		{
			leftKnob.OnDragStart -= LeftKnobOnDragStart;
			leftKnob.OnDragEnd -= KnobLineActiveOnDragEnd;
			leftKnob = null;
		}

		if (rightKnob != null)
		{
			rightKnob.OnDragStart -= RightKnobOnDragStart;
			rightKnob.OnDragEnd -= KnobLineActiveOnDragEnd;
			rightKnob = null;
		}

		if (knobLineActive != null)
		{
			knobLineActive.OnDragStart -= KnobLineOnDragStart;
			knobLineActive.OnDragEnd -= KnobLineActiveOnDragEnd;
			knobLineActive = null;
		}
	}

	private void KnobLineActiveOnDragEnd(Control arg1, InputEvent arg2)
	{
		// Drag moves write data with recordAction false; only this final write at drag end passes
		// true.
		UpdateData(true);
		WorldCreator.UIManager.EndInvisibleMouseDrag();

		//center the mouse on the element
		WorldCreator.UIManager.SetSystemMousePosition(arg1.GlobalBounds.Center);
	}

	private float ToNorSpace(float f)
	{
		// Example: Min 0, Max 10, f 2.5 gives 0.25. Equal Min and Max divide by zero and yield
		// infinity or NaN.
		return (f - Min) / (Max - Min);
	}

	private float ToRealSpace(float f)
	{
		// Inverse of ToNorSpace: with Min 0 and Max 10, 0.25 gives 2.5.
		return f * (Max - Min) + Min;
	}

	public override void UpdateUI()
	{
		if (leftKnob == null || rightKnob == null) return;

		// Non-RangeF data leaves value unchanged; the margins set here are then recomputed by
		// RefreshValues through UpdatePositions.
		if (control?.GetFirstDataFunction()?.GetData() is RangeF r)
		{
			value = new RangeF(ToNorSpace(r.Min), ToNorSpace(r.Max));

			//knob sizes don't matter since margin can't go outside control
			leftKnob.Margin = new Margin(value.Min * (knobLine.GlobalBounds.Width - leftKnob.GlobalBounds.Width + rightKnob.GlobalBounds.Width), 0, 0, 0);
			rightKnob.Margin = new Margin((value.Max - value.Min) * (knobLine.GlobalBounds.Width - rightKnob.GlobalBounds.Width), 0, 0, 0);
		}

		UpdatePositions(false);
		UpdateTexts();
	}

	public override void UpdateData(bool recordAction)
	{
		control?.GetFirstDataFunction()?.SetData(new RangeF(ToRealSpace(value.Min), ToRealSpace(value.Max)), recordAction);
	}

	private void SetMin(float v)
	{
		// Pushing the left edge past the right drags the right edge along: (0.3, 0.5) with
		// SetMin(0.6) gives (0.6, 0.6).
		value.Min = v;
		if (v > value.Max) value.Max = v;
	}

	private void SetMax(float v)
	{
		value.Max = v;
		// Mirror of SetMin: a right edge below the left pulls the left edge down with it.
		if (v < value.Min) value.Min = v;
	}

	private void LeftKnobOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - leftKnob.GlobalBounds.Left;
		mouseStart = arg2.MousePosition.X;

		// The UI manager hides the cursor and reports movement deltas to the given callback until
		// the drag ends.
		WorldCreator.UIManager.StartInvisibleMouseDrag(LeftKnobOnDragging);
	}

	private void LeftKnobOnDragging(Vector2 delta)
	{
		// Example: a 20 px delta on a 200 px control with multiplier 0.1 moves the edge by 0.01.
		var normalMove = delta.X / control.GlobalBounds.Width * changeMultiplier;
		SetMin(Dispatch.FloatExtensions.Saturate(value.Min + normalMove));
		RefreshValues(false, true);
	}

	private void RightKnobOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - rightKnob.GlobalBounds.Left;
		mouseStart = arg2.MousePosition.X;

		WorldCreator.UIManager.StartInvisibleMouseDrag(RightKnobOnDragging);
	}

	private void RightKnobOnDragging(Vector2 delta)
	{
		var normalMove = delta.X / control.GlobalBounds.Width * changeMultiplier;
		SetMax(Dispatch.FloatExtensions.Saturate(value.Max + normalMove));
		RefreshValues(false, true);
	}

	private void KnobLineOnDragStart(Control arg1, InputEvent arg2)
	{
		dragStart = arg2.MousePosition.X - rightKnob.GlobalBounds.Left;
		mouseStart = arg2.MousePosition.X;
		WorldCreator.UIManager.StartInvisibleMouseDrag(KnobLineOnDragging);
	}

	private void KnobLineOnDragging(Vector2 delta)
	{
		var normalMove = delta.X / control.GlobalBounds.Width * changeMultiplier;

		//edge is too high, so reduce it more
		var edgeValue = value.Max + normalMove;
		if (edgeValue > 1) normalMove -= edgeValue - 1;

		//edge is too low, so reduce it more
		var edgeValue2 = value.Min + normalMove;
		if (edgeValue2 < 0) normalMove -= edgeValue2;

		value.Min = Dispatch.FloatExtensions.Saturate(value.Min + normalMove);
		value.Max = Dispatch.FloatExtensions.Saturate(value.Max + normalMove);

		RefreshValues(false, true);
	}

	private void RefreshValues(bool recordAction, bool updateData)
	{
		if (leftKnob == null || rightKnob == null || knobLine == null) return;

		var totalWidth = knobLine.GlobalBounds.Width;
		var knobSize = leftKnob.GlobalBounds.Width;
		var knobSize2 = rightKnob.GlobalBounds.Width;
		var availSpace = totalWidth - (knobSize + knobSize2);
		leftKnob.Margin = new Margin(value.Min * availSpace, 0, 0, 0);
		rightKnob.Margin = new Margin(value.Max * availSpace + knobSize, 0, 0, 0);

		var pos = knobLine.GlobalBounds.Left;

		//update active line
		if (knobLineActive != null)
		{
			// The active line starts at the left knob's right edge, measured from the line's left,
			// and spans the gap up to the right knob's left edge.
			knobLineActive.Margin = new Margin(leftKnob.GlobalBounds.Right - pos, 0, 0, 0);
			knobLineActive.AbsoluteWidth = rightKnob.GlobalBounds.Left - leftKnob.GlobalBounds.Right;
		}

		// During drags updateData is true, so every move writes to the data function without
		// recording an action.
		if (updateData) UpdateData(recordAction);
		UpdateTexts();
	}

	private void UpdateTexts()
	{
		// Labels show values converted back to Min..Max, formatted with the invariant culture.
		if (leftValueLabel != null)
			leftValueLabel.Text = ToRealSpace(value.Min).ToString(CultureInfo.InvariantCulture);

		if (rightValueLabel != null)
			rightValueLabel.Text = ToRealSpace(value.Max).ToString(CultureInfo.InvariantCulture);
	}

	private void UpdatePositions(bool recordAction)
	{
		// Layout-only refresh used by the bound setters, UpdateUI and size changes, so these never
		// write data.
		RefreshValues(recordAction, false);
	}
}
