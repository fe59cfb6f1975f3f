/*
 * Binds a horizontal slider to the value behind its control's first data function. A value from 0
 * to 1 in normalizedValue is mapped linearly onto min..max. UpdateUI reads the bound float or int
 * into normalizedValue and moves the knob, and UpdateData writes the mapped value back. Clicks on
 * the line and invisible-mouse drags of the knob or label change normalizedValue. Scrolling during
 * a drag picks the drag sensitivity, which AfterRender draws above the knob. Refresh looks up the
 * named child parts and rewires their events, calling Release first so that handlers are not
 * attached twice.
 */
using System.Globalization;
using System.Numerics;
using Veldrid.Sdl2;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;
using Annotations;
using BoolEditors;
using Dispatch;
using TextConverterRangeEditors;
using SkiaSharp;
using WC = WorldCreator3.WorldCreator;

namespace WorldCreator3.UI.Controls.State;

/// <summary>
/// Registered under the label "slider". Values are stored normalized and mapped through Min and
/// Max.
/// </summary>
[Label("slider")]
public class SliderState : ControlState
{
    /// <summary>
    /// Names of child controls that Refresh searches for. They are resolved into the Control fields
    /// further down.
    /// </summary>
    private string knobControl;
    private string knobLineControl;
    private string knobLineActiveControl;
    private string labelControl;
    private bool inverseSlider = false;
    
    /// <summary>
    /// Changing either bound re-reads the data through UpdateUI, because the same stored value maps
    /// to a different normalized position.
    /// </summary>
    [FloatRangeEditor(float.MinValue, float.MaxValue, null)]
    public float Min
    {
        get => min;
        set
        {
            min = value;
            UpdateUI();
        }
    }
    [FloatRangeEditor(float.MinValue, float.MaxValue, null)]
    public float Max
    {
        get => max;
        set
        {
            max = value;
            UpdateUI();
        }
    }
    
    /// <summary>
    /// For an int slider, true records an action during a drag each time the rounded number
    /// changes, instead of only when the drag ends.
    /// </summary>
    public bool ActionOnChange { get; set; }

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
    
    [UIEditorAttributeString(null)]
    public string KnobLineControl
    {
        get => knobLineControl;
        set
        {
            knobLineControl = value;
            Refresh();
        }
    }
    
    [UIEditorAttributeString(null)]
    public string KnobLineActiveControl
    {
        get => knobLineActiveControl;
        set
        {
            knobLineActiveControl = value;
            Refresh();
        }
    }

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
    /// Maps a normalized value to the rounded number it stands for; with min 0, max 10 and v 0.34
    /// the lerp gives 3.4, which rounds to 3.
    /// </summary>
    private int GetIntValue(float v) => Interpolate.Lerp(min, max, v.Saturate()).RoundInt();

    [BoolEditor(null)]
    public bool InverseSlider
    {
        get => inverseSlider;
        set
        {
            inverseSlider = value;
            Refresh();
        }
            
    }
    
    /// <summary>
    /// Setting this pushes the value to the data without recording an action.
    /// </summary>
    public float NormalizedValue
    {
        get => normalizedValue;
        set
        {
            normalizedValue = value;
            UpdateData(false);
        }
    }

    private float min, max;
    private float normalizedValue;
    private Control knob;
    private Control knobLine;
    private Control knobLineActive;
    private Control label;
    
    /// <summary>
    /// scrollVal 1 selects a step of 0.1 once SetControl calls UpdateScrollMul.
    /// </summary>
    public SliderState()
    {
        min = 0;
        max = 1f;
        scrollVal = 1;
    }

    /// <summary>
    /// The early return and the unsubscribe from the previous control keep the size and scroll
    /// handlers from being attached twice.
    /// </summary>
    public override void SetControl(Control control)
    {
        if (this.control == control) return;
        if (this.control != null)
        {
            this.control.OnSizeChanged -= UpdatePosition;
            this.control.OnScroll -= Scroll;
        }
        this.control = control;
        this.control.OnSizeChanged += UpdatePosition;
        this.control.OnScroll += Scroll;
        UpdateScrollMul();
        Refresh();
    }

    /// <summary>
    /// Draws the current drag step above the knob, only while the knob is being dragged.
    /// </summary>
    private void AfterRender(SKCanvas canvas)
    {
        if (knob == null || !knob.IsDragged) return;
        using var labelPaint = new SKPaint()
        {
            Typeface = WC.UIManager.GlobalTypeFace,
            TextSize = 13,
            TextAlign = SKTextAlign.Center,
            Color = SKColors.White,
            HintingLevel = SKPaintHinting.Full,
            SubpixelText = true,
            IsAntialias = true
        };

        var bounds = knob.GlobalBounds;
        string str = changeMultiplier.ToString(CultureInfo.InvariantCulture);
        SKRect rect = default;
        labelPaint.MeasureText(str, ref rect);
        // Centers the measured text box horizontally on the knob, with its bottom 5 pixels above
        // the knob.
        rect.Location = new(bounds.Center.X - rect.Width * 0.5f, bounds.Top - 5 - rect.Height);
        // Inflate pads each side, so the box grows by 12 pixels in width and 4 in height.
        rect.Inflate(3.0f * 2, 1.0f * 2);

        labelPaint.Color = new(200, 200, 200);
        canvas.DrawRoundRect(new(rect, 5), labelPaint);
        
        labelPaint.Color = new(0, 0, 0);
        canvas.DrawText(str, bounds.Center.X, bounds.Top - 5, labelPaint);
    }

    private int scrollVal;
    /// <summary>
    /// Drag sensitivities, indexed by scrollVal, from coarsest at index 0 to finest.
    /// </summary>
    private static readonly float[] stepSizes = new[] { 1f, 0.1f, 0.05f, 0.01f, 0.005f, 0.001f, 0.0005f, 1e-5f };
    private float changeMultiplier;

    private void UpdateScrollMul()
    {
        changeMultiplier = stepSizes[scrollVal];
    }
    
    /// <summary>
    /// Scrolling only counts while the knob or the line is dragged. Scrolling up lowers the index
    /// and so enlarges the step: from index 1, one notch up gives index 0 and a step of 1.
    /// </summary>
    private void Scroll(Control arg1, InputEvent arg2)
    {
        if (knob?.IsDragged == true || knobLine.IsDragged)
        {
            arg2.Use();
            scrollVal -= (int)arg2.Scroll;
            scrollVal = scrollVal.Clamp(0, stepSizes.Length - 1);
            UpdateScrollMul();
        }
    }

    private void UpdatePosition(Control c)
    {
        UpdatePosition();
    }

    /// <summary>
    /// Release runs first so that handlers from an earlier lookup are detached before the parts are
    /// found again.
    /// </summary>
    public override void Refresh()
    {
        Release();
        knob = control?.FindControl(c => c.Name == knobControl, true, true);
        knobLine = control?.FindControl(c => c.Name == knobLineControl, true, true); 
        knobLineActive = control?.FindControl(c => c.Name == knobLineActiveControl, true, true); 
        label = control?.FindControl(c => c.Name == labelControl, true, true);
        WC.OnAfterUIRender += AfterRender;
        if (knobLineActive != null) knobLineActive.RenderFirst = true;
        if (label != null)
        {
            label.Cursor = SDL_SystemCursor.SizeWE;
            label.OnDragStart += LabelDragStart;
            label.OnDragEnd += LabelDragEnd;
            label.DragEnabled = true;
            label.Selectable = true;
        }
        // Without a named line, the whole control acts as the line for clicks and width
        // measurement.
        if (knobLine == null) knobLine = control;
        if (knobLine != null)
        {
            knobLine.DragEnabled = true;
            knobLine.Selectable = true;
            knobLine.OnMouseDown += MouseDown;
        }

        if (knob != null)
        {
            knob.DragEnabled = true;
            knob.Selectable = true;
            knob.OnDragStart += DragStart;
            knob.OnDragEnd += DragEnd;
        }
        
        // Custom properties on the control override the bounds and ActionOnChange. Each bound
        // assignment triggers UpdateUI.
        if (control?.GetCustomProperty("min", true) is float mn) Min = mn;
        if (control?.GetCustomProperty("max", true) is float mx) Max = mx;
        if (control?.GetCustomProperty("actionOnChange", true) is bool aoc) ActionOnChange = aoc;
        UpdateUI();
    }

    private void MouseDown(Control arg1, InputEvent arg2)
    {
        if (knob == null) return;
        var bounds = knobLine.GlobalBounds;
        var x = (arg2.MousePosition.X - bounds.Left - knob.GlobalBounds.Width * 0.5f).Clamp(0,
            bounds.Width - knob.GlobalBounds.Width);
        normalizedValue = (x / (bounds.Width - knob.GlobalBounds.Width)).Saturate();
        if (InverseSlider) normalizedValue = 1f - normalizedValue;
        UpdateData(false);
        // Reading the data back lets an int slider snap to the stored whole number.
        UpdateUI();
        knob.StartDrag(arg2);
    }

    /// <summary>
    /// Records the final value as an undoable action, then puts the hidden system cursor back over
    /// the knob.
    /// </summary>
    private void DragEnd(Control arg1, InputEvent arg2)
    {
        UpdateData();
        WC.UIManager.EndInvisibleMouseDrag();
        WC.UIManager.SetSystemMousePosition(knob.GlobalBounds.Center);
    }

    /// <summary>
    /// Dragging the label adjusts float sliders only.
    /// </summary>
    private void LabelDragStart(Control arg1, InputEvent arg2)
    {
        if (isIntSlider) return;
        WC.UIManager.StartInvisibleMouseDrag(LabelOnDragging);
    }
    
    private void LabelDragEnd(Control arg1, InputEvent arg2)
    {
        if (isIntSlider) return;
        UpdateData();
        WC.UIManager.EndInvisibleMouseDrag();
        WC.UIManager.SetSystemMousePosition(arg1.GlobalBounds.Center);
    }

    private void LabelOnDragging(Vector2 delta)
    {
        if (isIntSlider) return;
        // Uses the same scaling as a knob drag: the whole control width times the step gives the
        // change in normalized value.
        var v = delta.X / control.GlobalBounds.Width * changeMultiplier;
        normalizedValue = (normalizedValue + v).Saturate();
        UpdateData(false);
        UpdateUI();
    }

    /// <summary>
    /// Detaches every handler that Refresh attached and clears the part references.
    /// </summary>
    public override void Release()
    {
        if (knob != null)
        {
            knob.OnDragStart -= DragStart;
            knob.OnDragEnd -= DragEnd;
            knob = null;
        }
        if (knobLine != null)
        {
            knobLine.OnMouseDown -= MouseDown;
            knobLine = null;
        }
        if (label != null)
        {
            label.OnDragStart -= LabelDragStart;
            label.OnDragEnd -= LabelDragEnd;
        }

        knobLineActive = null;
        knobLine = null;
        label = null;
        WC.OnAfterUIRender -= AfterRender;
    }

    private bool isIntSlider;

    /// <summary>
    /// Data that is neither float nor int leaves normalizedValue unchanged. Int data also marks the
    /// slider as an int slider.
    /// </summary>
    public override void UpdateUI()
    {
        if (control?.GetFirstDataFunction(true)?.GetData() is float v)
        {
            normalizedValue = ((v - Min) / (Max - Min)).Saturate();
        }

        else if (control?.GetFirstDataFunction(true)?.GetData() is int i)
        {
            isIntSlider = true;
            normalizedValue = ((i - Min) / (Max - Min)).Saturate();
        }
        
        UpdatePosition();
    }

    /// <summary>
    /// The value is clamped before the lerp, so the written value stays within min..max.
    /// </summary>
    public override void UpdateData(bool recordAction = true)
    {
        normalizedValue = normalizedValue.Saturate();
        var val = Interpolate.Lerp(min, max, normalizedValue);

        if (isIntSlider) control?.GetFirstDataFunction(true)?.SetData(val.RoundInt(), recordAction, null);
        else control?.GetFirstDataFunction(true)?.SetData(val, recordAction, null);
    }

    /// <summary>
    /// Jumps to the pointer like MouseDown, but records the value right away and starts the
    /// invisible drag itself.
    /// </summary>
    private void LineDragStart(Control c, InputEvent e)
    {
        var bounds = knobLine.GlobalBounds;
        var x = (e.MousePosition.X - bounds.Left - knob.GlobalBounds.Width * 0.5f).Clamp(0,
            bounds.Width - knob.GlobalBounds.Width);
        normalizedValue = x / (bounds.Width - knob.GlobalBounds.Width);
        UpdateData();
        UpdatePosition();
        WC.UIManager.StartInvisibleMouseDrag(Dragging);
    }

    private void DragStart(Control c, InputEvent e)
    {
        WC.UIManager.StartInvisibleMouseDrag(Dragging);
    }

    private void Dragging(Vector2 delta)
    {
        var bounds = knobLine.GlobalBounds;
        // Only the horizontal mouse delta counts. With a control 200 wide, a delta of 20 and a
        // step of 0.1, the change is 0.01.
        float change = delta.X / control.GlobalBounds.Width * changeMultiplier;
        if (InverseSlider)
        {
            change = -change;
        }


        // For a whole-number slider with ActionOnChange, the value is recorded only when the
        // rounded integer changes. Each recorded action therefore marks a new number.
        if (isIntSlider && ActionOnChange)
        {
            float oldNormalizedValue = normalizedValue;
            float newNormalizedValue = (normalizedValue + change).Saturate();
            normalizedValue = newNormalizedValue;
            if (GetIntValue(oldNormalizedValue) != GetIntValue(newNormalizedValue))
            {
                UpdateData();
            }
        }
        else
        {
            // Goes through the property, so the data is updated on every move without recording an
            // action.
            NormalizedValue = (normalizedValue + change).Saturate();
        }

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (knob == null) return;
        float t = normalizedValue;
        // For int sliders the knob snaps to whole steps of the range: with a range of 4 and t 0.6,
        // 2.4 rounds to 2, giving t 0.5.
        if (isIntSlider) t = (t * (max - min)).RoundInt() / (max - min);
        // Knob travel is the line width minus the knob width, so the knob stays inside the line at
        // both ends.
        var w = t * (knobLine.GlobalBounds.Width - knob.GlobalBounds.Width);
        if (knobLineActive != null)
        {
            knobLineActive.HorizontalLayoutMode = LayoutMode.Absolute;
            knobLineActive.AbsoluteWidth = w;
            if (InverseSlider)
                knobLineActive.AbsoluteWidth += knob.GlobalBounds.Width * 0.5f;
        }

        if (InverseSlider)
        {
            // When inverted, the left margin places the knob w pixels from the right end of the
            // line.
            knob.Margin = new Margin(knobLine.GlobalBounds.Width - knob.GlobalBounds.Width - w, 0, 0, 0);
        }

        if (label != null)
        {
            if (isIntSlider)
            {
                label.Text = Interpolate.Lerp(min, max, normalizedValue).RoundInt().ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // Float values show at most five decimal places, using the invariant culture.
                label.Text =
                    Interpolate.Lerp(min, max, normalizedValue).ToString("0.#####", CultureInfo.InvariantCulture);
            }
        }
    }
}
