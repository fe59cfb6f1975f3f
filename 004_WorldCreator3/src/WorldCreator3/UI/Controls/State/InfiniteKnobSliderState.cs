namespace WorldCreator3.UI.Controls.State;

using System.Globalization;
using SkiaSharp;
using Util;
using Util.Extensions;
using Annotations;
using BoolEditors;
using ColorEditors;
using Dispatch;

/// <summary>
/// A spring knob. The knob's distance from the line's center sets how fast Value changes, and on
/// release the knob returns to the center.
/// </summary>
[LabelAttribute("infiniteknobslider")]
public class InfiniteKnobSliderState : ControlState
{
	/// <summary>
	/// Line controlName
	/// 
	/// Line should be a rectangle where the data will be aligned on with its center
	/// </summary>
	private string lineControl;
	
	/// <summary>
	/// Knob controlname
	/// </summary>
	private string knobControl;

    /// <summary>
    /// Label controlName
    /// </summary>
    private string labelControl;
    
    /// <summary>
	/// Overlay shading name
	/// </summary>
	private string overlayShadingName;

	/// <summary>
	/// Line control
	/// </summary>
	private Control line;
	
	/// <summary>
	/// Label control
	/// </summary>
	private Control label;
	
	/// <summary>
	/// Knob control
	/// </summary>
	private Control knob;
	
	/// <summary>
	/// Shading for the overlay
	/// </summary>
	private UIShading overlayShading;

	/// <summary>
	/// Mouse offset inside the knob when dragging started
	/// </summary>
	private float dragStart;

	/// <summary>
	/// Current value
	/// </summary>
	private float value;

	/// <summary>
	/// Time the knob has been held at its outer position
	/// </summary>
	private float maxTime;

	/// <summary>
	/// UI line control
	/// </summary>
	[UIEditorAttributeString(null)]
	public string LineControl
	{
		get => lineControl;
		set
		{
			lineControl = value;
			Refresh();
		}
	}
	
	/// <summary>
	/// UI Knob control
	/// </summary>
	[UIEditorAttributeString(null)]
	public string KnobControl
	{
		get => knobControl;
		set
		{
			knobControl = value;
			Refresh();
		}
	}

    /// <summary>
    /// UI Label control
    /// </summary>
    [UIEditorAttributeString(null)]
    public string LabelControl
    {
        get => labelControl;
        set
        {
	        labelControl = value;
	        Refresh();
        }
    }

    /// <summary>
    /// Color at the start
    /// </summary>
    [ColorEditorAttribute(null)]
    public SKColor StartColor { get; set; }

    /// <summary>
    /// Color at the end
    /// </summary>
    [ColorEditorAttribute(null)]
    public SKColor EndColor { get; set; }

    /// <summary>
    /// Actual value
    /// </summary>
    public float Value
    {
	    get => value;
	    set
	    {
		    // Unlike the other slider, every set is pushed to the model and the label, even when
		    // the value is unchanged.
		    this.value = value;
		    UpdateData(false);
		    UpdateText();
	    }
    }

    /// <summary>
    /// Dont read/write settings to control. Useful if parent control state sets the value manually
    /// </summary>
    [BoolEditorAttribute(null)]
    public bool DisableDatabinding { get; set; }

	/// <summary>
	/// Set the given control
	/// </summary>
	/// <param name="control"></param>
	/// <exception cref="NotSupportedException"></exception>
	public override void SetControl(Control control)
	{
		if (this.control == control)
			return;
		
		if (this.control != null)
			throw new NotSupportedException();
		
		this.control = control;
		this.control.OnSizeChanged += (c) => UpdatePosition();
		Refresh();
	}

	/// <summary>
	/// Refresh links
	/// </summary>
	public override void Refresh()
	{
		Release();

		line = control?.FindControl(c => c.Name == lineControl, true, true);
		label = control?.FindControl(c => c.Name == labelControl, true, true);
		knob = control?.FindControl(c => c.Name == knobControl, true, true);
		if (overlayShadingName != null)
			control?.Canvas?.Skin.ShadingFile.Shading.TryGetValue(overlayShadingName, out overlayShading);

		// Handlers are attached only when both line and knob are found.
		if (line != null && knob != null)
		{
			knob.DragEnabled = true;
			knob.Selectable = true;

			knob.OnDragStart += DragStart;
			knob.OnDragging += Dragging;
			knob.OnDragEnd += DragEnd;

			knob.OnAfterRenderControl += KnobOnAfterRenderControl;

			line.OnAfterRenderControl += LineOnAfterRender;
		}

		UpdateUI();
		UpdatePosition();
	}

	private void KnobOnAfterRenderControl(UIRenderInfo arg1, Control arg2)
	{
		if (knob == null)
			return;

		var k = knob.GlobalBounds;
		using var p = new SKPaint();

		// The color blends from StartColor at the center to EndColor at either end of travel.
		p.Color = StartColor.Interpolate(EndColor, MathF.Abs(knobOffset));
		arg1.Canvas.DrawCircle(k.Center.X, k.Center.Y, k.Width * 0.5f, p);
	}

	private float knobOffset;

	private void UpdatePosition()
	{
		if (knob != null && line != null)
			knob.Margin = new Margin(line.GlobalBounds.Width * 0.5f - knob.GlobalBounds.Width * 0.5f, 0, 0, 0);
	}
	
	/// <summary>
	/// Update the line
	/// </summary>
	private void LineOnAfterRender(UIRenderInfo arg1, Control arg2)
	{
		if (knob == null || line == null)
			return;
		
		if (knob.IsDragged)
		{
			// maxTime grows while the knob is held past 99% of travel and shrinks at the same rate
			// otherwise, never below 0.
			if (FloatExtensions.AbsFloat(knobOffset) > 0.99f)
				maxTime += arg1.DeltaTime;
			else
				maxTime = FloatExtensions.Max(maxTime - arg1.DeltaTime, 0f);
			// The rate per second is |offset|^3 * 200 * (2*maxTime^2 + 1). For example, offset 0.5
			// gives 25/s, and a full offset held for 1 s gives 600/s.
			float v = MathF.Pow(FloatExtensions.AbsFloat(knobOffset), 3) * arg1.DeltaTime * 200f * (maxTime * maxTime * 2f + 1f);
			Value += v * MathF.Sign(knobOffset);
		}

		using var p = new SKPaint();
		arg1.Canvas.Save();
		
		var l = line.GlobalBounds;
		var k = knob.GlobalBounds;
		// Knob bounds are made relative to the line to match the translation below.
		k.X -= l.X;
		k.Y -= l.Y;
		
		arg1.Canvas.Translate(l.Left, l.Top);
		l.X = 0;
		l.Y = 0;

		var end = StartColor.Interpolate(EndColor, MathF.Abs(knobOffset));

		var e = l;
		// e spans from the line's center toward the knob, |offset| of half the width. For example,
		// width 200 and offset -0.5 give X 50 and width 50.
		e.Width = FloatExtensions.AbsFloat(knobOffset) * l.Width * 0.5f;
		e.X = l.Width * 0.5f;
		if (knobOffset < 0)
			e.X -= l.Width * 0.5f * FloatExtensions.Max(-knobOffset, 0);

		var start = new SKPoint(e.X, 0);
		var end2 = new SKPoint(e.Width+e.X, 0);
		
		// The swap keeps the gradient running from the center outward on both sides.
		if (knobOffset < 0)
			(start, end2) = (end2, start);
		
		var transparent = new SKColor(StartColor.Red, StartColor.Green, StartColor.Blue, (byte)0); // Equivalent to SKColors.Transparent but with start color
		p.Shader = SKShader.CreateLinearGradient(start, end2, new[]
		{
			transparent, transparent, StartColor, end
		}, new[]
		{
			0f, (1f-FloatExtensions.AbsFloat(knobOffset)) * 0.2f, 0.3f, 1f
		}, SKShaderTileMode.Clamp);

		p.IsAntialias = true;
		
		using var path = new SKPath();
		const float f = 8f;
		const float d = 10f;
		const float d2 = 1f;
		const float h2 = 1.5f;
		
		// The shape tapers from a 3 px stem at the center out to the knob's full height.
		if (knobOffset > 0)
		{
			path.MoveTo(e.X, e.Center.Y-h2);
			path.CubicTo(e.X, e.Center.Y-h2, k.Center.X-d, k.Top+f, k.Center.X-d2, k.Top);
			path.LineTo(k.Center.X-d2, k.Bottom);
			path.CubicTo(k.Center.X-d2, k.Bottom, k.Center.X-d, k.Bottom-f, e.X, e.Center.Y+h2);
		}
		else
		{
			path.MoveTo(e.Right, e.Center.Y+h2);
			path.CubicTo(e.Right, e.Center.Y+h2, k.Center.X+d, k.Bottom-f, k.Center.X+d2, k.Bottom);
			path.LineTo(k.Center.X+d2, k.Top);
			path.CubicTo(k.Center.X+d2, k.Top, k.Center.X+d, k.Top+f, e.Right, e.Center.Y-h2);
		}
		path.Close();
		
		arg1.Canvas.DrawPath(path, p);
		
		p.Shader?.Dispose();
		p.Shader = SKShader.CreateLinearGradient(start, end2, 
			new[]
			{
				StartColor, StartColor, end
			},
			new [] 
			{
				0f, 0.3f, 1f
			}, SKShaderTileMode.Clamp);
		
		// The knob is hidden while dragged, so this circle stands in for it.
		arg1.Canvas.DrawCircle(k.Center.X, k.Center.Y, k.Width * 0.5f, p);

		arg1.Canvas.Restore();
	}

	/// <summary>
	/// Release references
	/// </summary>
	public override void Release()
	{
		if (knob != null)
		{
			knob.OnDragStart -= DragStart;
			knob.OnDragging -= Dragging;
			knob.OnDragEnd -= DragEnd;
			knob.OnAfterRenderControl -= KnobOnAfterRenderControl;
			knob = null;
		}

		if (line != null)
			line.OnAfterRenderControl -= LineOnAfterRender;
		
		label = null;
	}

	/// <summary>
	/// Pull data from model
	/// </summary>
	public override void UpdateUI()
	{
		if (DisableDatabinding)
			return;
		
		if (control?.GetFirstDataFunction()?.GetData() is float f)
			Value = f;
	}

	/// <summary>
	/// Save data to model
	/// </summary>
	public override void UpdateData(bool recordAction)
	{
		if (DisableDatabinding)
			return;
		control?.GetFirstDataFunction()?.SetData(value, recordAction);
	}

	/// <summary>
	/// Drag has started
	/// </summary>
	private void DragStart(Control c, InputEvent e)
	{
		if (knob == null)
			return;
		// Keeping the grab offset stops the knob from jumping under the pointer.
		dragStart = e.MousePosition.X - knob.GlobalBounds.Left;
		
		knob.Visible = false;
	}

	/// <summary>
	/// Drag has ended
	/// </summary>
	private void DragEnd(Control arg1, InputEvent arg2)
	{
		UpdatePosition();
		// Resetting knobOffset and maxTime here stops the change and clears the hold boost.
		knobOffset = 0;
		maxTime = 0f;
		if (knob != null)
			knob.Visible = true;
	}

	/// <summary>
	/// Mouse is dragged
	/// </summary>
	private void Dragging(Control arg1, InputEvent arg2)
	{
		if (knob == null || line == null)
			return;
		var l = line.GlobalBounds;
		float maxX = l.Width-knob.GlobalBounds.Width;
		var x = FloatExtensions.Clamp(arg2.MousePosition.X-l.Left-dragStart, 0, maxX);
		knob.Margin = new Margin(x, 0, 0, 0);
		// Maps x from 0..maxX onto -1..1, with 0 at the center.
		knobOffset = (x / maxX) * 2 - 1;
	}

	/// <summary>
	/// Update the label
	/// </summary>
	private void UpdateText()
	{
		if (label != null)
		{
			// Uses the invariant culture with up to six decimals, so 2 shows "2" and 1.5 shows
			// "1.5" in every locale.
			label.Text = value.ToString("0.######", CultureInfo.InvariantCulture);
		}
	}
}
