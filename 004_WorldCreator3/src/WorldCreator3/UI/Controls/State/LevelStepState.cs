/*
 * Edits a list of level step values as draggable points on a chart drawn over the bound control.
 * UpdateUI copies the List<float> from the control's data function into the steps array. The mouse
 * handlers change that array, and UpdateData writes it back, rounded, into the same list.
 * BeginChange snapshots the values before an edit, and EndChange turns each changed step into an
 * undoable action within one group. FindIndex maps a mouse position to a step index, or to
 * ushort.MaxValue for the left label strip, which stands for all steps at once.
 */
using System.Numerics;
using Annotations;
using Dispatch;
using SkiaSharp;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State;

[Label("levelstep")]
public class LevelStepState : ControlState
{
    /// <summary>
    /// Width of the left strip holding the percentage labels; the columns start after it, and mouse
    /// input inside it addresses all steps together.
    /// </summary>
    public float LeftPadding { get; set; } = 20;
    public float TopPadding { get; set; } = 2;
    /// <summary>
    /// The bottom strip holds the level numbers and is the double-click target for resetting one
    /// step to 100.
    /// </summary>
    public float BottomPadding { get; set; } = 20;
    public float TextHeightOff { get; set; } = 0;
    /// <summary>
    /// Trims the connecting lines at each point and, scaled by 1.25, is the hit distance in
    /// FindIndex.
    /// </summary>
    public float Radius { get; set; } = 6.0f;

    /// <summary>
    /// Index being dragged: -1 for none, or ushort.MaxValue when the whole set is dragged from the
    /// label strip.
    /// </summary>
    int activeIndex = -1;
    int hoverIndex = -1;
    /// <summary>
    /// Working copy of the bound list; stays null unless the data function yields a
    /// List&lt;float&gt;, in which case Refresh wires no handlers.
    /// </summary>
    float[]? steps;
    /// <summary>
    /// Snapshot taken by BeginChange and compared index by index in EndChange.
    /// </summary>
    List<float> oldValues = new();
    bool changeStarted;
    /// <summary>
    /// Offset of the press from the hit point's centre, so a dragged point keeps the spot where it
    /// was grabbed instead of jumping to the cursor.
    /// </summary>
    Vector2 dragOff = Vector2.Zero;

    /// <summary>
    /// A state binds to one control for its life: passing the same control again is ignored, and
    /// passing a different one throws.
    /// </summary>
    public override void SetControl(Control control)
    {
        if (this.control == control) return;
        if (this.control != null) throw new NotSupportedException();
        this.control = control;
        Refresh();
    }

    void AfterRenderControl(UIRenderInfo arg1, Control arg2)
    {
        if (steps == null) return;
        
        // Only the first StepCount+1 steps are drawn, limited by the array length. One spare
        // column is left after the last point: with width 220, LeftPadding 20 and nr 4, step is 40
        // and the points sit at x 60, 100, 140 and 180.
        var nr = Math.Min(WorldCreator.Properties.TerrainBase.StepCount+1, steps.Length);
        var c = arg1.Canvas;
        c.Save();
        var bounds = arg2.GlobalBounds;
        // Drawing uses local coordinates, so the bounds are moved to the origin once the canvas is
        // translated.
        c.Translate(bounds.Left, bounds.Top);        
        bounds.X = bounds.Y = 0;

        var h = bounds.Width - LeftPadding;
        var step = h / (nr + 1);

        SKRect lb = bounds.ToSkiaRect();
        lb.Top += TopPadding;
        lb.Bottom -= BottomPadding;
        SKColor trans = new();
        
        
        using var shdr = new SKPaint();
        // Alpha ramps from 0 at the plot's left edge to 140 half a column further right. The
        // second stop is step over the plot width, along a vector half the plot width long. Clamp
        // keeps it at 140 beyond that.
        shdr.Shader = SKShader.CreateLinearGradient(new SKPoint(lb.Left + LeftPadding, 0), new SKPoint(lb.Left + LeftPadding + (lb.Width-LeftPadding) * 0.5f, 0), 
            new[] { new SKColor(trans.Red, trans.Green, trans.Blue, 0), new SKColor(trans.Red, trans.Green, trans.Blue, 140) }, 
            new[] { 0, step/(lb.Width - LeftPadding) }, SKShaderTileMode.Clamp);

        var start = LeftPadding;

        // The filled area rises from the bottom to the first value, passes through each point,
        // runs flat for one more column at the last value, then drops back down.
        var p = new SKPath();
        p.MoveTo(start, lb.Bottom);
        p.LineTo(start, GetY(steps[0], ref lb));

        for (int i = 0; i < nr; i++)
        {
            var v = steps[i];
            var y = GetY(v, ref lb);
            start+=step;
            p.LineTo(new SKPoint(start, y));
        }
        start += step;
        p.LineTo(start, GetY(steps[nr-1], ref lb));
        p.LineTo(new SKPoint(start, lb.Bottom));

        p.Close();
        c.DrawPath(p, shdr);

        using var dottedLine = new SKPaint();
        dottedLine.Color = new SKColor(255, 255, 255, 40);
        dottedLine.IsStroke = true;
        c.DrawRect(lb, dottedLine);
        dottedLine.IsStroke = false;
        
        using var textPainter = new SKPaint();
        textPainter.IsAntialias = true;
        textPainter.Color = SKColors.White;
        textPainter.TextAlign = SKTextAlign.Right;
        textPainter.TextSize = 10;
        textPainter.Typeface = WorldCreator.UIManager.GlobalTypeFace;
        var ym = textPainter.FontMetrics;
        // Shifts the baseline so each label sits roughly centred on its grid line.
        float lineOff = -ym.Top * 0.5f - ym.Descent;

        float minus = lb.Height / 4;

        // Three grid lines at quarter heights, labelled 75, 50 and 25 from the top.
        for (int i = 1; i < 4; i++)
        {
            var v = 100 - (int)(i * 25);
            c.DrawText(v.ToString(), LeftPadding - 5, i*minus + lineOff + lb.Top, textPainter);
            c.DrawLine(LeftPadding, i * minus + lb.Top, bounds.Width, i*minus + lb.Top, dottedLine);
        }

        textPainter.TextAlign = SKTextAlign.Center;
        var xpo = LeftPadding+step;
        for (int i = 0; i < nr; i++)
        {
            // steps name is value
            c.DrawText(FloatExtensions.RoundInt(steps[i]).ToString(), xpo, lb.Top - ym.Descent - 4 - TextHeightOff, textPainter);
            c.DrawText((i + 1).ToString(), xpo, lb.Bottom - ym.Top + TextHeightOff, textPainter); // level name is level
            // A stem runs from the bottom up to the point, stopping Radius short of the point's
            // centre.
            c.DrawLine(xpo, lb.Bottom, xpo, lb.Bottom - steps[i] * 0.01f * lb.Height + Radius, dottedLine);

            xpo += step;
        }

        // From here on, points are placed relative to the plot's top-left, so y is (1 - value/100)
        // times h0. With h0 = 80, a value of 25 gives y = 60.
        c.Translate(LeftPadding, TopPadding);
        using var dp = new SKPaint();
        dp.Color = SKColors.White;
        dp.IsStroke = true;
        dp.IsAntialias = true;

        using var active = new SKPaint();
        active.Color = new SKColor(255, 210, 0);
        active.IsAntialias = true;

        using var hover = new SKPaint();
        hover.Color = new SKColor(255, 255, 255);
        hover.IsAntialias = true;

        using var line = new SKPaint();
        line.Color = SKColors.White;
        line.IsAntialias = true;

        var h0 = bounds.Height - (TopPadding + BottomPadding);

        float lx = 0;
        float ly = (1.0f - steps[0] * 0.01f) * h0;
        float off = 0;

        for (int i = 0; i < nr; i++)
        {
            off += step;
            var y = (1.0f - steps[i] * 0.01f) * h0;

            // Each segment runs from the previous point to this one and is shortened by Radius at
            // both ends so it meets the circle outlines. The first segment starts untrimmed at the
            // left edge.
            Vector2 vec = new (off - lx, y - ly);
            float distance = vec.Length();
            vec /= distance;
            vec *= Radius;
            c.DrawLine(lx + (i > 0 ? vec.X : 0), ly + (i > 0 ? vec.Y : 0), off - vec.X, y - vec.Y, line);

            c.DrawCircle(off, y, 4, dp);
            // The active highlight wins. Hover shows only while nothing is pressed, unless the
            // hover is over the label strip, which lights every point.
            if (activeIndex == i || activeIndex == ushort.MaxValue) c.DrawCircle(off, y, 4, active);
            else if ((activeIndex < 0 && hoverIndex == i) || hoverIndex == ushort.MaxValue) c.DrawCircle(off, y, 4, hover);

            lx = off;
            ly = y;
        }
        
        // A flat tail extends one column past the last point, matching the filled area.
        c.DrawLine(lx + Radius, ly, lx+step, ly, line);
        
        c.Translate(-LeftPadding, 0);
        c.Restore();
    }

    /// <summary>
    /// Unhooks first so repeated refreshes do not add handlers twice, then reloads the values.
    /// Drawing and input are wired only when a List&lt;float&gt; is bound.
    /// </summary>
    public override void Refresh()
    {
        Release();
        UpdateUI();
        if (steps == null) return;
        control.OnAfterRenderControl += AfterRenderControl;
        control.OnDragging += ControlOnDragging;
        control.OnDragEnd += ControlOnDragEnd;
        control.OnHover += ControlOnHover;
        control.OnMouseDown += ControlOnMouseDown;
        control.OnMouseUp += ControlOnMouseUp;
        control.OnMouseLeave += ControlOnMouseLeave;
        control.OnDoubleClick += ControlOnDoubleClick;
        control.DragEnabled = true;
        control.Selectable = true;
    }

    /// <summary>
    /// A left double-click in the bottom label row resets the step nearest the cursor to 100. In
    /// the left label strip it sets every step to the height under the cursor, recorded as one
    /// change.
    /// </summary>
    private void ControlOnDoubleClick(Control arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != InputEvent.MouseButtons.Left) return;

        SKRect lb = arg1.GlobalBounds.ToSkiaRect();
        if (arg2.MousePosition.X - lb.Left > LeftPadding)
        {
            // check steps
            if (arg2.MousePosition.Y > lb.Bottom - BottomPadding)
            {
                var i = FindIndex(arg2.MousePosition, false);
                if(i >= 0) Set(i, 100);
            }
        }
        else
        {
            lb.Top += TopPadding;
            lb.Bottom -= BottomPadding;

            var y = arg2.MousePosition.Y;
            // Inverted so the top of the plot is 100 and the bottom is 0; Saturate clamps the
            // fraction to 0..1 before it is scaled.
            var v = FloatExtensions.Saturate(1.0f - ((y - lb.Top) / lb.Height)) * 100;
            
            BeginChange();
            for (int i = 0; i < steps.Length; i++) steps[i] = v;
            EndChange();
            UpdateData(false);
        }

    }

    /// <summary>
    /// Must run before an edit; EndChange records nothing unless a snapshot is pending.
    /// </summary>
    void BeginChange()
    {
        oldValues.Clear();
        oldValues.AddRange(steps);
        changeStarted = true;
    }

    /// <summary>
    /// Mouse up and drag end can both call this, and changeStarted turns the second call into a
    /// no-op. Each step that differs from the snapshot becomes its own redo/undo pair in one group.
    /// Each closure first raises the stored property change type, then writes into the list fetched
    /// from the data function when it runs, not into the steps array.
    /// </summary>
    void EndChange()
    {
        if (!changeStarted) return;
        changeStarted = false;
        var t = control.GetCustomProperty(nameof(WorldCreator3.Settings.PropertyChangedType), true) as PropertyChangedType?;

        ActionManager.Get.OpenGroup("Level step changed");
        for (int i = 0; i < steps.Length; i++)
        {
            if (oldValues[i] != steps[i])
            {
                // These copies give each closure its own index and values.
                var ii = i;
                var v = steps[i];
                var op = oldValues[i];
                ActionManager.Get.Add("Set level step " + ii, () =>
                {
                    if(t != null) WorldCreator.Change(t.Value);
                    if (control?.GetFirstDataFunction(true)?.GetData() is List<float> l2) l2[ii] = v;
                }, () =>
                {
                    if (t != null) WorldCreator.Change(t.Value);
                    if (control?.GetFirstDataFunction(true)?.GetData() is List<float> l) l[ii] = op;
                });
            }
        }
        ActionManager.Get.CloseGroup();
    }


    /// <summary>
    /// Moves the step under the cursor, or every step over the label strip, by one unit in the
    /// scroll's direction, clamped to 0..100.
    /// </summary>
    void ControlOnScroll(Control arg1, InputEvent arg2)
    {
        BeginChange();
        var mouse = arg2.MousePosition;
        var index = FindIndex(mouse, false);
        // all elements
        if (index == ushort.MaxValue)
        {
            // all to same
            for (int i = 0; i < steps.Length; i++)
                steps[i] = FloatExtensions.Clamp(steps[i] + MathF.Sign(arg2.Scroll), 0, 100);
            UpdateData(false);
        }
        else if(index >= 0 && index < steps.Length)
        {
            steps[index] = FloatExtensions.Clamp(steps[index] + MathF.Sign(arg2.Scroll), 0, 100);
            UpdateData(false);
        }
        EndChange();
    }


    void ControlOnMouseUp(Control arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != InputEvent.MouseButtons.Left) return;
        activeIndex = -1;
        EndChange();
    }

    /// <summary>
    /// Passing true means a press in a column away from any point makes that step jump to the
    /// cursor height at once.
    /// </summary>
    void ControlOnMouseDown(Control arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != InputEvent.MouseButtons.Left) return;
        BeginChange();
        activeIndex = FindIndex(arg2.MousePosition, true);
     }

    void ControlOnHover(Control arg1, InputEvent arg2)
    {
        hoverIndex = FindIndex(arg2.MousePosition, false);
    }

    void ControlOnDragEnd(Control arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != InputEvent.MouseButtons.Left) return;
        activeIndex = -1;
        UpdateData(false);
        EndChange();
    }

    /// <summary>
    /// Over the label strip, vertical movement shifts all steps equally: moving up 20 px on an 80
    /// px plot adds 25. Otherwise the dragged step follows the cursor minus the grab offset.
    /// </summary>
    void ControlOnDragging(Control arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != InputEvent.MouseButtons.Left) return;
        var mouse = arg2.MousePosition;
        
        var lb = arg1.GlobalBounds.ToSkiaRect();

        if (activeIndex == ushort.MaxValue)
        {
            lb.Top += TopPadding;
            lb.Bottom -= BottomPadding;
            var v = -arg2.MouseDelta.Y / lb.Height * 100;
            for (int i = 0; i < steps.Length; i++)
                steps[i] = FloatExtensions.Clamp(steps[i] + v, 0, 100);
            UpdateData(false);
        }
        else if (activeIndex >= 0)
        {
            lb.Top += TopPadding;
            lb.Bottom -= BottomPadding;

            var y = mouse.Y - dragOff.Y;
            var v = FloatExtensions.Saturate(1.0f - ((y - lb.Top) / lb.Height)) * 100;
            Set(activeIndex, v);
        }
    }

    /// <summary>
    /// Resolves the mouse position in three tiers. Inside the control but within LeftPadding, it
    /// returns ushort.MaxValue. Within Radius*1.25 of a point, it returns that point's index and
    /// records dragOff. Otherwise it returns the column nearest the cursor's x, or -1 when that
    /// column falls outside the array.
    /// </summary>
    int FindIndex(Vector2 mouse, bool setWhenOutside) // only record if this true
    {
        int nr = Math.Min(WorldCreator.Properties.TerrainBase.StepCount + 1, steps.Length);
        var lb = control.GlobalBounds.ToSkiaRect();
        lb.Top += TopPadding;
        lb.Bottom -= BottomPadding;

        var h = (lb.Width - LeftPadding);
        var step = h / (nr+1);

        // check min level plane
        if (control.GlobalBounds.Contains(mouse))
        {
            var xo = mouse.X - lb.Left;
            if (xo < LeftPadding)
            {
                return ushort.MaxValue;
            }
        }

        var x = lb.Left + LeftPadding;
        var bounds = mouse;
        for (int i = 0; i < nr; i++)
        {
            var dp = x + (i + 1) * step;

            var height = steps[i];

            var y = GetY(height, ref lb);

            Vector2 pos = new(dp, y);
            var d = Vector2.Distance(pos, bounds);
            if (d < Radius * 1.25f)
            {
                dragOff = bounds - pos;
                return i;
            }
        }

        // With step 40, a cursor 90 px right of the label strip gives 90/40 - 1 = 1.25, which
        // rounds to column 1.
        var size = (int)FloatExtensions.RoundFloat((bounds.X - x) / step - 1.0f);
        if (size >= 0 && size < steps.Length)
        {
            if (setWhenOutside)
            {
                var y = GetHeight(bounds.Y, ref lb);
                Set(size, y);
            }

            return size;
        }

        return -1;
    }

    /// <summary>
    /// Clamps to 0..100 and writes only when the value actually changes, so no data update is sent
    /// for an unchanged step.
    /// </summary>
    void Set(int idx, float value)
    {
        var nh = FloatExtensions.Clamp(value, 0, 100);
        if (nh != steps[idx])
        {
            steps[idx] = nh;
            UpdateData(false);
        }
    }

    public override void Release()
    {
        control.OnAfterRenderControl -= AfterRenderControl;
        control.OnDragging -= ControlOnDragging;
        control.OnDragEnd -= ControlOnDragEnd;
        control.OnHover -= ControlOnHover;
        control.OnMouseDown -= ControlOnMouseDown;
        control.OnMouseUp -= ControlOnMouseUp;
        control.OnScroll -= ControlOnScroll;
        control.OnMouseLeave -= ControlOnMouseLeave;
        control.OnDoubleClick -= ControlOnDoubleClick;
    }

    void ControlOnMouseLeave(Control arg1, InputEvent arg2)
    {
        hoverIndex = -1;
    }

    /// <summary>
    /// Works on a copy, so edits reach the bound list only through UpdateData.
    /// </summary>
    public override void UpdateUI()
    {
        if (control?.GetFirstDataFunction(true)?.GetData() is List<float> l) steps = l.ToArray();
    }

    /// <summary>
    /// Rewrites the bound list in place with each step rounded to an integer. The steps array keeps
    /// its fractional values, so drags move smoothly.
    /// </summary>
    public override void UpdateData(bool recordAction)
    {
        if (control?.GetFirstDataFunction(true)?.GetData() is List<float> l)
        {
            l.Clear();
            foreach(var ss in steps) l.Add(FloatExtensions.RoundInt(ss));
            control?.GetFirstDataFunction(true)?.SetData(l, false);
        }
    }

    /// <summary>
    /// Maps a 0..100 value to a y inside bounds, with 100 at the top: with top 2 and height 80, a
    /// value of 25 maps to 2 + 0.75 * 80 = 62.
    /// </summary>
    static float GetY(float height, ref SKRect bounds) => bounds.Top + (1.0f - height * 0.01f) * bounds.Height;
    /// <summary>
    /// Inverse of GetY: with the same bounds, y = 62 gives (1 - 60/80) * 100 = 25.
    /// </summary>
    static float GetHeight(float height, ref SKRect bounds) => (1.0f - (height - bounds.Top) / bounds.Height) * 100;
}
