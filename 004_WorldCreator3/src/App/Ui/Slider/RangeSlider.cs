/*
 * Edits a RangeF value held by the control's data function, using two drag handles, a draggable
 * bar between them, and a numeric text box on each side. Internally the range is kept as fractions
 * of the Min..Max span. UpdateUI converts the data into those fractions, and UpdateData maps them
 * back with a lerp and writes the result. Handle and bar drags run through an invisible mouse drag
 * that reports deltas. A mouse scroll during a drag picks a speed multiplier, which is drawn above
 * the dragged part. Drag moves and text edits write uncommitted values, and only the end of a drag
 * writes with commit set.
 */
using SkiaSharp;
using System;
using System.Globalization;
using System.Numerics;
using WorldCreator3;
using WorldCreator3.Core.Types;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;

namespace App.Ui.Slider
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal sealed class RangeSlider : Control
    {
        /// <summary>
        /// Speed multipliers ordered from fastest to slowest; scrolling during a drag selects one
        /// by index.
        /// </summary>
        private static readonly float[] DragSpeeds = new float[] { 1f, 0.1f, 0.05f, 0.01f, 0.005f, 0.001f, 0.0005f, 1e-05f };

        /// <summary>
        /// Fractions of the Min..Max span; the drag paths keep both ends inside 0..1 with Min not
        /// above Max.
        /// </summary>
        private RangeF normalizedRange;
        private Control track;
        private Control rangeBar;
        private Control minHandle;
        private Control maxHandle;
        private TextInput.TextBox minTextBox;
        private TextInput.TextBox maxTextBox;
        private TextConverterFloat minConverter;
        private TextConverterFloat maxConverter;
        private float dragSpeed = 0.1f;
        private int dragSpeedIndex = 0;
        /// <summary>
        /// Set when a drag starts and kept afterwards; DrawDragSpeed and OnHandleDragEnd read it to
        /// know which part moved.
        /// </summary>
        private Control draggedControl;

        private Action<float> valueChanged;

        private float min;

        public float Min
        {
            get
            {
                return this.min;
            }
            set
            {
                // Passing the bound to both converters makes text-box input limits follow the
                // slider's range.
                this.min = value;
                if (this.minConverter != null) this.minConverter.MinValue = this.min;
                if (this.maxConverter != null) this.maxConverter.MinValue = this.min;
            }
        }

        private float max;

        public float Max
        {
            get
            {
                return this.max;
            }
            set
            {
                this.max = value;
                if (this.minConverter != null) this.minConverter.MaxValue = this.max;
                if (this.maxConverter != null) this.maxConverter.MaxValue = this.max;
            }
        }

        private bool actionOnChange;

        public bool ActionOnChange
        {
            get
            {
                return this.actionOnChange;
            }
            set
            {
                this.actionOnChange = value;
            }
        }

        /// <summary>
        /// True while any of the three draggable parts is being dragged; this gates the
        /// scroll-to-change-speed behaviour.
        /// </summary>
        private bool IsDragging => this.minHandle.IsDragged || this.maxHandle.IsDragged || this.rangeBar.IsDragged;

        public RangeSlider()
        {
            this.HorizontalLayoutMode = LayoutMode.Fill;
            this.VerticalLayoutMode = LayoutMode.Shrink;
            this.LayoutDirection = LayoutDirection.Horizontal;
            this.minTextBox = this.AddGet(new TextInput.TextBox(Strings2.StringLookup.Decode2(1479641767 ^ 1479640819), Strings2.StringLookup.Decode2(unchecked(-(-1819181894)) ^ 1819184954), Strings2.StringLookup.Decode2(-665261343 ^ -665262511)) { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 40.0f });
            // Track that holds the bar and both handles; UpdateHandles positions them through
            // their left margins.
            this.track = this.AddGet(new Control()
            {
                Name = Strings2.StringLookup.Decode2(~-1039086112 ^ 1039078891),
                StyleName = Strings2.StringLookup.Decode2(805433504 << 4 ^ 2043390),
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Content,
                VerticalAlignment = 0.0f,
                LayoutDirection = LayoutDirection.None,
                Margin = new Margin(5.0f, 0.0f, 5.0f, 0.0f)
            });
            // Its width is computed by UpdateHandles; dragging it moves the whole range.
            this.rangeBar = this.track.AddGet(new Control()
            {
                Name = Strings2.StringLookup.Decode2(~841478243 ^ -841472118),
                StyleName = Strings2.StringLookup.Decode2(412488381 ^ 412498577),
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Content,
                DragEnabled = true
            });
            this.minHandle = this.track.AddGet(new Control()
            {
                Name = Strings2.StringLookup.Decode2(~-626251238 ^ 626261437),
                StyleName = Strings2.StringLookup.Decode2(742288241 ^ 742292689),
                LayoutMode = LayoutMode.Content,
                DragEnabled = true
            });
            this.maxHandle = this.track.AddGet(new Control()
            {
                Name = Strings2.StringLookup.Decode2(unchecked(-483190327 + -866789812) ^ -1349986183),
                StyleName = Strings2.StringLookup.Decode2(~-1006664374 ^ 1006660885),
                LayoutMode = LayoutMode.Content,
                DragEnabled = true
            });
            this.maxTextBox = this.AddGet(new TextInput.TextBox(Strings2.StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359141389), Strings2.StringLookup.Decode2(969317105 ^ 969315981), Strings2.StringLookup.Decode2(~841478243 ^ -841481428)) { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 40.0f, Margin = new Margin(5.0f, 0.0f, 0.0f, 0.0f) });
            // Created with Min and Max as they are at this point; the Min and Max setters update
            // the converters later.
            this.minConverter = new TextConverterFloat(this.Min, this.Max, 1.0f);
            this.minTextBox.Converter = this.minConverter;
            this.minConverter.OnTextChanged += new Action<float>(this.OnMinTextChanged);
            this.maxConverter = new TextConverterFloat(this.Min, this.Max, 1f);
            this.maxTextBox.Converter = this.maxConverter;
            this.maxConverter.OnTextChanged += new Action<float>(this.OnMaxTextChanged);
            // All three draggable parts share the same start and end handlers; draggedControl
            // tells them apart.
            this.minHandle.OnDragStart += new Action<Control, InputEvent>(this.OnHandleDragStart);
            this.minHandle.OnDragEnd += new Action<Control, InputEvent>(this.OnHandleDragEnd);
            this.maxHandle.OnDragStart += new Action<Control, InputEvent>(this.OnHandleDragStart);
            this.maxHandle.OnDragEnd += new Action<Control, InputEvent>(this.OnHandleDragEnd);
            this.rangeBar.OnDragStart += new Action<Control, InputEvent>(this.OnHandleDragStart);
            this.rangeBar.OnDragEnd += new Action<Control, InputEvent>(this.OnHandleDragEnd);
            this.OnScroll += new Action<Control, InputEvent>(this.OnScrollWhileDragging);
            this.OnSizeChanged += new Action<Control>(this.HandleSizeChanged);
        }

        public void AddValueChanged(Action<float> handler)
        {
            this.valueChanged += handler;
        }

        public void RemoveValueChanged(Action<float> handler)
        {
            this.valueChanged -= handler;
        }

        private void OnScrollWhileDragging(Control sender, InputEvent inputEvent)
        {
            if (!this.IsDragging)
                return;
            inputEvent.Use();
            // A positive scroll lowers the index, which gives a larger multiplier: from index 2
            // (0.05), a scroll of +1 moves to index 1 (0.1). The clamp keeps the index within
            // 0..7.
            this.dragSpeedIndex -= (int)inputEvent.Scroll;
            this.dragSpeedIndex = IntExtensions.Clamp(this.dragSpeedIndex, 0, RangeSlider.DragSpeeds.Length - 1);
            this.dragSpeed = RangeSlider.DragSpeeds[this.dragSpeedIndex];
        }

        private void DrawDragSpeed(SKCanvas canvas)
        {
            // Nothing has been dragged yet, so there is no anchor for the label.
            if (this.draggedControl == null)
                return;

            using (var sKPaint = new SKPaint()
            {
                Typeface = WorldCreator.UIManager.GlobalTypeFace,
                TextSize = 13f,
                TextAlign = SKTextAlign.Center,
                Color = SKColors.White,
                HintingLevel = SKPaintHinting.Full,
                SubpixelText = true,
                IsAntialias = true
            })
            {
                RectF globalBounds = this.draggedControl.GlobalBounds;
                string text = this.dragSpeed.ToString(Strings2.StringLookup.Decode2(unchecked(-298745070 - 203621468) ^ -502376908), CultureInfo.InvariantCulture);
                var textBounds = default(SKRect);
                sKPaint.MeasureText(text, ref textBounds);
                // Centres the measured text box horizontally over the dragged part, with its
                // bottom 5 pixels above the part's top edge. Inflating it then adds 6 pixels of
                // padding on each side and 2 above and below for the background pill.
                textBounds.Location = new SKPoint(globalBounds.Center.X - textBounds.Width * 0.5f, globalBounds.Top - 5f - textBounds.Height);
                textBounds.Inflate(6f, 2f);
                sKPaint.Color = new SKColor(200, 200, 200);
                canvas.DrawRoundRect(new SKRoundRect(textBounds, 5f), sKPaint);
                sKPaint.Color = new SKColor(0, 0, 0);
                // With centre alignment, x is the midpoint and y is the baseline, which matches
                // the pill placed just above.
                canvas.DrawText(text, globalBounds.Center.X, globalBounds.Top - 5f, sKPaint);
            }
        }

        private void OnHandleDragEnd(Control sender, InputEvent inputEvent)
        {
            // Stops drawing the speed label once the drag is over.
            WorldCreator.OnAfterUIRender -= new Action<SKCanvas>(this.DrawDragSpeed);
            // The only committed write in a drag; every intermediate move used commit false.
            this.UpdateData(true);
            WorldCreator.UIManager.EndInvisibleMouseDrag();
            // Puts the hidden pointer back at the centre of the part that was dragged.
            WorldCreator.UIManager.SetSystemMousePosition(this.draggedControl.GlobalBounds.Center);
            this.Focus();
        }

        private void OnHandleDragStart(Control sender, InputEvent inputEvent)
        {
            this.draggedControl = sender;
            // From here on, pointer movement arrives as deltas in OnMouseDrag instead of as
            // ordinary pointer events.
            WorldCreator.UIManager.StartInvisibleMouseDrag(new Action<Vector2>(this.OnMouseDrag));
            WorldCreator.OnAfterUIRender += new Action<SKCanvas>(this.DrawDragSpeed);
            this.Focus();
        }

        private void OnMouseDrag(Vector2 delta)
        {
            // Converts pixel movement into a fraction of the slider width, scaled by speed: with a
            // width of 200, a delta of 20 and speed 0.1, the result is 0.01.
            float length = delta.X / this.GlobalBounds.Width * this.dragSpeed;
            if (this.draggedControl == this.minHandle)
            {
                // The min end is clamped to 0..1, then Max is pushed up if needed so the range
                // never inverts.
                this.normalizedRange.Min = Dispatch.FloatExtensions.Saturate(this.normalizedRange.Min + length);
                this.normalizedRange.Max = Dispatch.FloatExtensions.Max(this.normalizedRange.Min, this.normalizedRange.Max);
            }
            else if (this.draggedControl == this.maxHandle)
            {
                // Mirror of the min case: the max end is clamped, and Min is pulled down if
                // needed.
                this.normalizedRange.Max = Dispatch.FloatExtensions.Saturate(this.normalizedRange.Max + length);
                this.normalizedRange.Min = Dispatch.FloatExtensions.Min(this.normalizedRange.Min, this.normalizedRange.Max);
            }
            else if (this.draggedControl == this.rangeBar)
            {
                if (length < 0f)
                {
                    // The shift is limited so Min stops at 0, and both ends move by it so the
                    // width is kept. With Min 0.05 and length -0.1, num is 0.05, both ends drop by
                    // 0.05, and Min becomes 0.
                    float num = this.normalizedRange.Min - Dispatch.FloatExtensions.Max(this.normalizedRange.Min + length, 0.0f);
                    this.normalizedRange.Min -= num;
                    this.normalizedRange.Max -= num;
                }
                else
                {
                    // Same idea at the top: with Max 0.98 and length 0.1, num is -0.02, so both
                    // ends rise by 0.02 and Max reaches exactly 1.
                    float num = this.normalizedRange.Max - Dispatch.FloatExtensions.Min(this.normalizedRange.Max + length, 1f);
                    this.normalizedRange.Min -= num;
                    this.normalizedRange.Max -= num;
                }
            }
            // The order matters: UpdateTextBoxes reads the value back from the data function, so
            // the data must be written before the text boxes refresh.
            this.UpdateData(false);
            this.UpdateTextBoxes();
            this.UpdateHandles();
            this.Focus();
        }

        private void UpdateHandles()
        {
            RangeF range = this.normalizedRange;
            // Usable travel is the track width minus both handle widths. The max handle is also
            // offset by the min handle's width, so the handles sit side by side when Min equals
            // Max. Example: track 200 with 10-pixel handles gives a travel of 180. A range of
            // 0.25..0.75 puts the min handle at 45 and the max handle at 145. The bar then starts
            // at 50 and is 95 wide.
            float width = this.track.GlobalBounds.Width - (this.maxHandle.GlobalBounds.Width + this.minHandle.GlobalBounds.Width);
            this.minHandle.Margin = new Margin(range.Min * width, 0.0f, 0.0f, 0.0f);
            this.maxHandle.Margin = new Margin(range.Max * width + this.minHandle.GlobalBounds.Width, 0.0f, 0.0f, 0.0f);
            this.rangeBar.Margin = new Margin(this.minHandle.Margin.Left + this.minHandle.GlobalBounds.Width * 0.5f, 0.0f, 0.0f, 0.0f);
            this.rangeBar.AbsoluteWidth = this.maxHandle.Margin.Left - this.minHandle.Margin.Left - this.maxHandle.GlobalBounds.Width * 0.5f;
        }

        private void UpdateTextBoxes()
        {
            // The text boxes change only when the bound data is a RangeF.
            if (this.GetFirstDataFunction(true)?.GetData() is RangeF range)
            {
                this.minTextBox.Text = range.Min.ToString(Strings2.StringLookup.Decode2(unchecked(41666353 + 462381357) ^ 504050152), CultureInfo.InvariantCulture);
                this.maxTextBox.Text = range.Max.ToString(Strings2.StringLookup.Decode2(-934354036 ^ -934348230), CultureInfo.InvariantCulture);
            }
        }

        protected override void UpdateUI()
        {
            // Maps data into fractions: with Min 0, Max 100 and data 20..60, the result is
            // 0.2..0.6.
            if (this.GetFirstDataFunction(true)?.GetData() is RangeF range)
                this.normalizedRange = new RangeF((range.Min - this.Min) / (this.Max - this.Min), (range.Max - this.Min) / (this.Max - this.Min));
            this.UpdateTextBoxes();
            this.UpdateHandles();
        }

        public override void UpdateData(bool commit)
        {
            // Inverse of the mapping in UpdateUI: a fraction t becomes Min + (Max - Min) * t.
            RangeF range = new RangeF(Interpolate.Lerp(this.Min, this.Max, this.normalizedRange.Min), Interpolate.Lerp(this.Min, this.Max, this.normalizedRange.Max));
            // With no data function, nothing is written.
            this.GetFirstDataFunction(true)?.SetData(range, commit, null);
        }

        private void OnMinTextChanged(float value)
        {
            // A typed min above the current max drags the max along, keeping the range ordered.
            // The typed box already shows the value, so only the data and the handles are
            // refreshed.
            this.normalizedRange.Min = (value - this.Min) / (this.Max - this.Min);
            if (this.normalizedRange.Min > this.normalizedRange.Max)
                this.normalizedRange.Max = this.normalizedRange.Min;
            this.UpdateData(false);
            this.UpdateHandles();
        }

        private void OnMaxTextChanged(float value)
        {
            // Mirror of OnMinTextChanged: a typed max below the current min lowers the min to
            // match.
            this.normalizedRange.Max = (value - this.Min) / (this.Max - this.Min);
            if (this.normalizedRange.Max < this.normalizedRange.Min)
                this.normalizedRange.Min = this.normalizedRange.Max;
            this.UpdateData(false);
            this.UpdateHandles();
        }

        /// <summary>
        /// A new size changes the track width, so the handle positions must be recomputed.
        /// </summary>
        private void HandleSizeChanged(Control sender) => this.UpdateHandles();
    }
}
