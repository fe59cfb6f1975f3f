/*
 * Turns horizontal mouse drags on a named line control into an unbounded float offset, which is
 * read from and written back to the control's first data function. Refresh finds the line and
 * label children by name and subscribes drag, mouse and render handlers to the line. Dragging
 * picks a step size from the pointer's vertical distance to the line, adds the scaled horizontal
 * movement to Offset and pins the system cursor inside the line. Rendering draws stripe and tick
 * patterns shifted by the accumulated movement, plus a step-size tooltip beside the cursor while
 * dragging.
 */
namespace WorldCreator3.UI.Controls.State;

using System.Numerics;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Util;
using Util.Extensions;
using Annotations;
using ColorEditors;
using Dispatch;
using static WorldCreator;

[LabelAttribute("infiniteslider")]
public class InfiniteSliderState : ControlState
{
	/// <summary>
	/// Line controlName
	/// 
	/// Line should be a rectangle where the data will be aligned on with its center
	/// </summary>
	private string lineControl;
	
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
    /// Shading for the overlay
    /// </summary>
    private UIShading overlayShading;

	/// <summary>
	/// Offset of scrollbar
	/// </summary>
	private float offset;

	/// <summary>
	/// Acceleration for moving the slider
	/// </summary>
	private float accelleration;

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
	/// UI Overlay shading
	/// </summary>
	[UIEditorAttributeString(null)]
	public string OverlayShading
	{
		get => overlayShadingName;
		set
		{
			overlayShadingName = value;
			Refresh();
		}
	}

	/// <summary>
	/// Color of the slider highlight
	/// </summary>
	[ColorEditorAttribute(null)]
	public SKColor Color { get; set; }

	/// <summary>
	/// Writes to the model only when the value actually changes, so assigning the same number again
	/// produces no SetData call.
	/// </summary>
	public float Offset
	{
		get => offset;
		set
		{
			if (offset != value)
			{
				offset = value;
				UpdateData(false);
			}
		}
	}

	/// <summary>
	/// Set the given control
	/// </summary>
	/// <param name="control"></param>
	/// <exception cref="NotSupportedException"></exception>
	public override void SetControl(Control control)
	{
		// Only one control can be attached: reassigning the same one does nothing, and assigning a
		// different one afterwards throws.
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
		// Each name setter calls Refresh, so handlers are detached from the previously found line
		// before the lookup runs again.
		Release();

		line = control?.FindControl(c => c.Name == lineControl, true, true);
		label = control?.FindControl(c => c.Name == labelControl, true, true);
		if (overlayShadingName != null)
			control?.Canvas?.Skin.ShadingFile.Shading.TryGetValue(overlayShadingName, out overlayShading);

		if (line != null)
		{
			line.DragEnabled = true;
			line.Selectable = true;

			line.OnMouseDown += MouseDown;
			line.OnDragStart += DragStart;
			line.OnDragging += Dragging;
			if (line.Canvas != null)
				line.Canvas.OnAfterControlsRender += CanvasOnAfterRender;
			line.OnAfterRenderControl += LineOnAfterRender;
		}
		
		UpdateUI();
	}

	private void CanvasOnAfterRender(UIRenderInfo obj)
	{
		if (!line.IsDragged)
			return;
		
		using var p = new SKPaint();
		p.TextAlign = SKTextAlign.Right;

		// These labels match the multipliers in Dragging index for index, so steps[scale] names
		// the amount one pixel of horizontal movement adds to Offset.
		string[] steps = { "0.001", "0.01", "0.1", "1", "10", "100", "1000" };
		Vector2 pos = UIManager.MousePosition;
		pos.X -= 10;
		
		string str = steps[scale];

		SKRect bounds = default;
		p.MeasureText(str, ref bounds);
		bounds.Offset(pos.X-bounds.Width, pos.Y);

		p.IsAntialias = true;
		p.FakeBoldText = true;
		p.Color = new SKColor(16, 16, 16, 230);
		// The measured text box sits left of the cursor and is grown by 10 px sideways and 4 px
		// vertically to form the rounded background.
		bounds.Inflate(10, 4);
		obj.Canvas.DrawRoundRect(bounds, 10, 10, p);

		p.Color = SKColors.White;
		obj.Canvas.DrawText(str, pos.X+2, pos.Y, p);
	}

	private void MouseDown(Control arg1, InputEvent arg2)
	{
		accelleration = 0f;
	}

	/// <summary>
	/// Update the line
	/// </summary>
	/// <param name="arg1"></param>
	/// <param name="arg2"></param>
	private void LineOnAfterRender(UIRenderInfo arg1, Control arg2)
	{
		var old = Offset;
		Offset += accelleration * arg1.DeltaTime;
		if (old != Offset)
			UpdateData(false);
		accelleration = FloatExtensions.InterpolateFrom(accelleration, 0, FloatExtensions.Saturate(arg1.DeltaTime));
		
		using var p = new SKPaint();
		
		var color = Color;
		
		var b = arg2.GlobalBounds.ToSkiaRect();
		arg1.Canvas.Save();
		arg1.Canvas.SetMatrix(SKMatrix.MakeTranslation(b.Left, b.Top));
		// After the matrix moves drawing to the line's top-left corner, b is shifted to the origin
		// so all later coordinates are local.
		b.Offset(-b.Left, -b.Top);

		// Fades from transparent at both ends to full in the middle; it is multiplied into each
		// pattern below with Modulate, so the stripes fade out towards the line's edges.
		var shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(b.Width, 0),
			new[]
			{
				SKColors.Transparent,
				SKColors.White,
				SKColors.Transparent
			}, 
			new float[]
			{
				0f,0.5f,1f
			}, SKShaderTileMode.Clamp);

		// Both patterns repeat horizontally and are shifted by the whole-pixel part of
		// mouseOffset, so they appear to scroll as the user drags.
		var off = SKMatrix.MakeTranslation(FloatExtensions.FloorInt(mouseOffset), 0);
		
		p.Shader = SKShader.CreateCompose(SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(2, 0),
			new[]
			{
				color,
				color,
				SKColors.Transparent,
				SKColors.Transparent
			}, new []
			{
				0, 0.5f, 0.5f, 1f
			}, SKShaderTileMode.Repeat, off), shader, SKBlendMode.Modulate);
		var r = b;
		// Limits the striped band to the middle half of the line; for a height of 20, top is 5 and
		// the band spans 5 to 15.
		var top = FloatExtensions.CeilInt(r.Height * 0.25f);
		r.Top += top;
		r.Bottom -= top;
		arg1.Canvas.DrawRect(r, p);
		
		// A 10 px period with stops at 0.1 and 0.2 gives one pixel of Color followed by
		// transparency, drawing a thin tick every 10 px over the full height.
		p.Shader = SKShader.CreateCompose(SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(10, 0),
			new[]
			{
				color,
				color,
				SKColors.Transparent,
				SKColors.Transparent
			}, new []
		{
			0, 0.1f, 0.1f, 0.2f
		}, SKShaderTileMode.Repeat, off), 
			shader, SKBlendMode.Modulate);
		arg1.Canvas.DrawRect(b, p);
		arg1.Canvas.Restore();
	}

	/// <summary>
	/// Release references
	/// </summary>
	public override void Release()
	{
		if (line != null)
		{
			line.OnDragStart -= DragStart;
			line.OnDragging -= Dragging;
			line.OnAfterRenderControl -= LineOnAfterRender;
			if (line.Canvas != null)
				line.Canvas.OnAfterControlsRender -= CanvasOnAfterRender;
			line = null;
		}
		
		label = null;
	}

	/// <summary>
	/// Pull data from model
	/// </summary>
	public override void UpdateUI()
	{
		if (control?.GetFirstDataFunction()?.GetData() is float f)
			Offset = f;
		
		UpdatePosition();
	}

	/// <summary>
	/// Save data to model
	/// </summary>
	public override void UpdateData(bool recordAction)
	{
		control?.GetFirstDataFunction()?.SetData(offset, recordAction);
	}

	/// <summary>
	/// Drag has started
	/// </summary>
	private void DragStart(Control c, InputEvent e)
	{
		lastMousePos = (int) e.MousePosition.X;
	}

	/// <summary>
	/// Mouse is dragged
	/// </summary>
	private void Dragging(Control arg1, InputEvent arg2)
	{
		accelleration = 0f;
		var mousePosition = (int)arg2.MousePosition.X;

		var scales = new float[] { 0.001f, 0.01f, 0.1f, 1, 10, 100, 1000 };

		var position = arg2.MousePosition.Y;
		var center = line.GlobalBounds.Center.Y;
		var distance = center - position;
		// Each 50 px of vertical distance from the line's center moves one step, with positions
		// below the line choosing larger steps. E.g. 100 px below: distance -100, -Round(-2) = 2,
		// plus 3 gives 5, so each pixel adds 100; on the center line scale is 3 and each pixel
		// adds 1.
		scale = -FloatExtensions.RoundInt(distance / 50f);
		
		scale += 3;

		scale = scale.Clamp(0, scales.Length - 1);

		var diff = mousePosition - lastMousePos;
		Offset += diff * scales[scale];
		// The scroll of the patterns uses at most the 1.0 multiplier, so they never move further
		// than the mouse did, while Offset can change by up to 1000 per pixel.
		mouseOffset += diff * scales[scale.Clamp(0, 3)];
		UpdatePosition();
		
		// Pinning the cursor at the line's edge means that while the user keeps pushing past it,
		// each event starts from that edge again, so the difference stays non-zero and Offset
		// keeps changing.
		mousePosition = mousePosition.Clamp((int)arg1.GlobalBounds.Left, (int)arg1.GlobalBounds.Right);
		
		UIManager.SetSystemMousePosition(new Vector2(mousePosition, (int)arg2.MousePosition.Y));
		
		// The clamped position is stored so the next difference is measured from where the cursor
		// was placed.
		lastMousePos = mousePosition;
	}

	private int lastMousePos;

	/// <summary>
	/// Zoom scale
	/// </summary>
	private int scale;

	/// <summary>
	/// Accumulated scaled movement, used only to shift the rendered patterns.
	/// </summary>
	private float mouseOffset;

	/// <summary>
	/// Update the label
	/// </summary>
	private void UpdatePosition()
	{
		if (line == null)
			return;
		
		if (label != null)
		{
			// The cast truncates toward zero, so 2.9 shows as "2" and -2.9 as "-2".
			label.Text = ((int)offset).ToString();
		}
	}
}
