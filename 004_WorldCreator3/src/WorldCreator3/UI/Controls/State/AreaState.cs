using System.Globalization;
using Annotations;
using WorldCreator3.Core.Types;

namespace WorldCreator3.UI.Controls.State
{
    /// <summary>
    /// Edits a rectangle in 0..1 (the export area) as four numbers: X, Y, width and height, each in
    /// a decimal box of the "controlgeneraldecimal" template. Typing writes the rectangle without an
    /// undo record.
    /// </summary>
    [Label("areacontrol")]
    public class AreaState : ControlState
    {
        private readonly Control[] boxes = new Control[4];
        private readonly TextConverterFloat[] converters = new TextConverterFloat[4];

        public override void SetControl(Control control)
        {
            if (this.control == control) return;
            this.control = control;
            // Built without a canvas, it builds its boxes when it is first drawn on one.
            control.OnBeforeRenderControl += (_, _) => { if (boxes[0] == null) Refresh(); };
            Refresh();
        }

        public override void Refresh()
        {
            control.Clear();
            // Without a canvas there is no template, so nothing is built until the first draw.
            if (control.Canvas == null) return;
            string[] names = { "X", "Y", Properties.Strings.Abbreviation_Width, Properties.Strings.Abbreviation_Height };
            for (int i = 0; i < 4; i++)
            {
                control.Add(new Control { StyleName = "controlcoordinatelabel", LayoutMode = LayoutMode.Content, Text = names[i] });
                boxes[i] = control.AddGet(new Control { TemplateControl = "controlgeneraldecimal" });
                boxes[i].UpdateFromTemplate(false);
                converters[i] = new TextConverterFloat(0, 1);
                ((TextState)boxes[i].State).Converter = converters[i];
                converters[i].OnTextChanged += _ => UpdateData(false);
            }
            UpdateUI();
        }

        public override void Release()
        {
        }

        public override void UpdateUI()
        {
            if (boxes[0] == null || control?.GetFirstDataFunction()?.GetData() is not RectF area) return;
            float[] values = { area.X, area.Y, area.Width, area.Height };
            for (int i = 0; i < 4; i++)
                ((TextState)boxes[i].State).SetText(values[i].ToString(CultureInfo.InvariantCulture), false);
        }

        public override void UpdateData(bool recordAction)
        {
            if (boxes[0] == null) return;
            control?.GetFirstDataFunction()?.SetData(new RectF(converters[0].Value, converters[1].Value, converters[2].Value, converters[3].Value), recordAction);
        }
    }
}
