/*
 * Edits a position with a north and an east decimal text box. It converts between the
 * Mercator-projected Vector2 held by the bound data function and the longitude and latitude shown
 * to the user. Refresh rebuilds a label and text box pair for each axis inside the bound control.
 * An edit in either box writes both values back. A comma-separated pair pasted into either box
 * fills both boxes at once, inside one action group. The boxes exist only after the control has a
 * canvas.
 */
using System;
using System.Numerics;
using Annotations;
using ImGuiNET;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
    [Label("coordinatecontrol")]
    public class CoordinateState : ControlState
    {
        private Control textboxN;
        private Control textboxE;

        private TextState textStateN;
        private TextState textStateE;

        private TextConverterFloat textConverterN;

        private TextConverterFloat textConverterE;

        public override void SetControl(Control control)
        {
            if (this.control == control) return;
            // Binding a second, different control throws. The lambda subscribed below is not
            // stored, so it stays attached to the first control.
            if (this.control != null) throw new NotSupportedException();
            this.control = control;
            // Built without a canvas, it builds its text boxes when it is first drawn on one.
            control.OnBeforeRenderControl += (_, _) => { if (textboxN == null) Refresh(); };
            Refresh();
        }

        public override void Refresh()
        {
            Release();
            // Removes every child of the bound control before rebuilding, so repeated calls do not
            // stack duplicate boxes.
            control.Clear();
            // Without a canvas nothing is built. The text boxes stay null until the first draw, and
            // UpdateUI then does nothing.
            if (control.Canvas == null) return;

            textboxN = Create(Strings.Abbreviation_North + " [Lat]", out textConverterN, out textStateN);
            textboxN.Margin = new Margin(0, 0, 6, 0);
            textboxE = Create(Strings.Abbreviation_East + " [Lon]", out textConverterE, out textStateE);

            textStateE.OnPaste += OnPaste;
            textStateN.OnPaste += OnPaste;

            UpdateUI();
        }

        private Control Create(string name, out TextConverterFloat tc, out TextState state)
        {
            // Each call appends a label and then a text box built from the decimal template, so
            // the two calls in Refresh give label, box, label, box in that order.
            control.AddGet(new Control{StyleName = "controlcoordinatelabel", LayoutMode = LayoutMode.Content, Text = name});
            Control textboxN = control.AddGet(new Control{TemplateControl = "controlgeneraldecimal"});
            textboxN.UpdateFromTemplate(false);
            // The bounds span the whole float range, and the converter's Value is what SetValue
            // reads for this axis.
            tc = new TextConverterFloat(float.MinValue, float.MaxValue, 1f);
            state = (TextState)textboxN.State;
            state.Converter = tc;
            tc.OnTextChanged += TextChanged;
            return textboxN;
        }

        private void OnPaste(ref string pastedtext, ref bool abortpasting)
        {
            // Only text of exactly two comma-separated numbers, parsed with the invariant culture,
            // is taken over. For example, "52.5,13.4" puts 52.5 in the north box and 13.4 in the
            // east box. Anything else returns early and the normal paste goes ahead.
            string[] splits = pastedtext.Split(',');
            if (splits.Length != 2) return;
            if (!float.TryParse(splits[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out float x) 
                || !float.TryParse(splits[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out float y)) return;

            // Cancels the default paste, then wraps both box updates and the data write in one
            // action group.
            abortpasting = true;
            ActionManager.Get.OpenGroup("coordinatepaste");
            textStateN.Paste(x.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
            textStateE.Paste(y.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
            SetValue(true);
            ActionManager.Get.CloseGroup();
        }

        private void TextChanged(float obj)
        {
            SetValue(false);
        }
        
        public override void Release()
        {
        }

        public override void UpdateUI()
        {
            if (textboxN == null) return;
            // East shows X (longitude) and north shows Y (latitude) of the value converted back
            // from Mercator.
            var valueXy = GetValue();
            ((TextState) textboxE.State).SetText(valueXy.X.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
            ((TextState) textboxN.State).SetText(valueXy.Y.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
        }

        public override void UpdateData(bool recordAction)
        {
            SetValue(recordAction);
        }

        private Vector2 GetValue()
        {
            Vector2 lonLat = default;
            // If the data function is missing or holds anything other than a Vector2, the result
            // is the zero vector.
            if (control?.GetFirstDataFunction()?.GetData() is Vector2 vector)
            {
                lonLat = vector;
                return lonLat.MercatorToLonLat();
            }
            return default;
        }

        private void SetValue(bool recordAction)
        {
            // X comes from the east converter and Y from the north one, matching GetValue, and the
            // pair is projected to Mercator before it is stored.
            Vector2 lonlat = new Vector2(textConverterE.Value, textConverterN.Value);
            control?.GetFirstDataFunction()?.SetData(lonlat.LonLatToMercator(), recordAction);
        }
    }
}
