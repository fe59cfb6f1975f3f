/*
 * Binds a control to a colour held by its first data function. After the nested "colorpreview"
 * child renders, a rounded swatch of that colour is drawn over it, and the "colortext" child shows
 * the colour as upper-case text. A left click toggles a popup: if the popup this state last opened
 * is still the canvas's current popup, it is closed; otherwise a new container holding the
 * "colorpickerpopup" template opens under the control and shares the control's data function.
 */
namespace WorldCreator3.UI.Controls.State;

using Annotations;
using SkiaSharp;
using Veldrid;
using WorldCreator3.Util.Extensions;

[Label("colorpickerpopup")]
public class ColorPickerPopupState : ControlState
{
    private Control lastPopup;
    private Control previewControl;
    private Control textControl;

    public override void SetControl(Control control)
    {
        if (control == null)
            return;
        this.control = control;
        Refresh();
    }

    public override void Refresh()
    {
        // Detaching first keeps repeated Refresh calls from stacking duplicate click and render
        // handlers.
        Release();
        control.OnClick += ControlOnClick;
        previewControl = control.FindControl(c => c.Name == "colorpreview", true, false);
        textControl = control.FindControl(c => c.Name == "colortext", true, false);
        if (previewControl != null)
            previewControl.OnAfterRenderControl += AfterRender;
    }

    public void SetColor(SKColor color)
    {
        var firstDataFunction = control.GetFirstDataFunction(true);
        firstDataFunction?.SetData(color, false, null);
    }

    private void AfterRender(UIRenderInfo arg1, Control arg2)
    {
        var data = control.GetFirstDataFunction(true)?.GetData();
        if (data == null)
            return;
        // The data is cast to SKColor, and the paint is disposed after drawing.
        using var skPaint = new SKPaint() {Color = (SKColor) data, IsAntialias = true};
        arg1.Canvas.DrawRoundRect(arg2.GlobalBounds.ToSkiaRect(), 5f, 5f, skPaint);
        textControl.Text = ((SKColor) data).ToString().ToUpperInvariant();
    }


    public override void Release()
    {
        control.OnClick -= ControlOnClick;
        if (previewControl != null)
            previewControl.OnAfterRenderControl -= AfterRender;
    }

    private void ControlOnClick(Control arg1, InputEvent arg2)
    {
        if (arg2.MouseButton != MouseButton.Left)
            return;
        // Only the popup this state opened is closed; if another popup replaced it, a fresh picker
        // opens instead.
        if (lastPopup != null && lastPopup == control.Canvas.CurrentPopup)
        {
            control.Canvas.ShowPopup(null, null);
        }
        else
        {
            var control3 = new Control {TemplateControl = "colorpickerpopup"};
            Control control1 = new () {StyleName = "picker", Padding = new Margin(8f)};
            var rectF = control.GlobalBounds;
            var left1 = rectF.Left;
            rectF = control.GlobalBounds;
            var bottom = rectF.Bottom;
            // For example, a control with Left 100 and Bottom 40 gives margins 99 and 41, so the
            // popup sits one pixel left of the control and one below it, and is one pixel wider.
            control1.Margin = new Margin(left1 - 1f, bottom + 1f, 0.0f, 0.0f);
            control1.AbsoluteWidth = control.GlobalBounds.Width + 1f;
            control1.HorizontalLayoutMode = LayoutMode.Absolute;
            control1.VerticalLayoutMode = LayoutMode.Shrink;
            control1.Selectable = true;
            control1.DataObjectFunc = control.GetFirstDataFunction(true);
            var control2 = control1;
            control2.Add(control3);
            control.Canvas.ShowPopup(control2, control);
            lastPopup = control2;
            // The template's text box edits the colour as hex text (AARRGGBB).
            if (control3.FindControl(c => c.State is TextState)?.State is TextState textState)
            {
                var converter = new TextConverterHexColor();
                textState.Converter = converter;
                if (control1.DataObjectFunc?.GetData() is SKColor color)
                    converter.Value = color;
                // Hex typed in the popup flows back through SetColor into the shared data
                // function.
                converter.OnTextChanged += SetColor;
            }
        }
    }

    /// <summary>
    /// Nothing to sync here, because the swatch reads the colour on every render.
    /// </summary>
    public override void UpdateUI()
    {
    }

    public override void UpdateData(bool recordAction)
    {
    }
}
