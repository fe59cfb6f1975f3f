namespace WorldCreator3.UI.Controls.State;

using Core.Types;
using Annotations;

/// <summary>
/// Keeps two child knob-slider states as a min/max pair bound to a RangeF.
/// </summary>
[LabelAttribute("infiniterangeslider")]
public class InfiniteRangeSliderState : ControlState
{
	/// <summary>
	/// Min Knob controlName
	/// </summary>
	private string minKnobControl;

	/// <summary>
	/// Max Knob controlName
	/// </summary>
	private string maxKnobControl;

	/// <summary>
	/// Min Knob control
	/// </summary>
	private Control minKnob;

	/// <summary>
	/// Max Knob control
	/// </summary>
	private Control maxKnob;

	/// <summary>
	/// Current range
	/// </summary>
	private RangeF range;

	/// <summary>
	/// UI Min Knob control
	/// </summary>
	[UIEditorAttributeString(null)]
	public string MinKnobControl
	{
		get => minKnobControl;
		set
		{
			minKnobControl = value;
			Refresh();
		}
	}

	/// <summary>
	/// UI Max Knob control
	/// </summary>
	[UIEditorAttributeString(null)]
	public string MaxKnobControl
	{
		get => maxKnobControl;
		set
		{
			maxKnobControl = value;
			Refresh();
		}
	}

	/// <summary>
	/// Set the given control
	/// </summary>
	/// <param name="control"></param>
	/// <exception cref="NotSupportedException"></exception>
	public override void SetControl(Control control)
	{
		if (this.control == control || control == null)
			return;

		if (this.control != null)
			throw new NotSupportedException();

		this.control = control;
		// The knobs are polled every frame before drawing.
		this.control.OnBeforeRenderControl += BeforeRenderControl;
		Refresh();
	}

	private void BeforeRenderControl(UIRenderInfo arg1, Control arg2)
	{
		UpdateValues();
	}

	private void UpdateValues()
	{
		var minState = minKnob?.State as InfiniteKnobSliderState;
		var maxState = maxKnob?.State as InfiniteKnobSliderState;
		// Moving min past max drags max along, and the reverse also applies. Min is checked first,
		// so if both cross in one frame, min wins and max's move is overwritten.
		if (minState != null && minState.Value != range.Min)
		{
			range.Min = minState.Value;
			if (range.Min > range.Max)
			{
				range.Max = range.Min;
				if (maxState != null)
					maxState.Value = range.Max;
			}
		}
		if (maxState != null && maxState.Value != range.Max)
		{
			range.Max = maxState.Value;
			if (range.Max < range.Min)
			{
				range.Min = range.Max;
				if (minState != null)
					minState.Value = range.Min;
			}
		}
		// The range is pushed every frame, unrecorded, even when nothing changed.
		UpdateData(false);
	}

	/// <summary>
	/// Refresh links
	/// </summary>
	public override void Refresh()
	{
		// Only children whose state is an InfiniteKnobSliderState are accepted.
		minKnob = control?.FindControl(c => c.Name == minKnobControl && c.State is InfiniteKnobSliderState, true, true);
		maxKnob = control?.FindControl(c => c.Name == maxKnobControl && c.State is InfiniteKnobSliderState, true, true);
		
		UpdateUI();
	}

	/// <summary>
	/// Release references
	/// </summary>
	public override void Release()
	{
		if (control != null)
			control.OnBeforeRenderControl -= BeforeRenderControl;
	}

	/// <summary>
	/// Pull data from model
	/// </summary>
	public override void UpdateUI()
	{
		// Model data that isn't a RangeF leaves the previous range in place.
		if (control?.GetFirstDataFunction()?.GetData() is RangeF f)
			range = f;
		
		var minState = minKnob?.State as InfiniteKnobSliderState;
		if (minState != null)
			minState.Value = range.Min;
		var maxState = maxKnob?.State as InfiniteKnobSliderState;
		if (maxState != null)
			maxState.Value = range.Max;
	}

	/// <summary>
	/// Save data to model
	/// </summary>
	public override void UpdateData(bool recordAction)
	{
		control?.GetFirstDataFunction()?.SetData(range, recordAction);
	}
}
