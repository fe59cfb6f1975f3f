/*
 * Edits a SmoothRangeF, read and written through the control's first data function, with a
 * two-handle track, two smoothing-offset sliders and two numeric text boxes. The shared state is
 * `slider`, which holds both ends as fractions of the Min..Max span. UpdateUI converts the bound
 * data into those fractions, and UpdateData converts them back with a lerp. Handle drags, the
 * draggable middle bar and typed values all change `slider`, then write the data and reposition
 * the parts. While a drag is active, the mouse wheel switches the drag sensitivity among fixed
 * steps, and a label above the dragged part shows the current step.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Dispatch;
using WorldCreator3;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;
using TextBox = TextInput.TextBox;
using SliderControl = Settings.Sliders.SliderControl;

namespace RangeSliders
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal sealed class RangeSliderControl : Control
    {
        /// <summary>
        /// Both ends are normalized to the Min..Max span, so with Min 0 and Max 10 a data value of
        /// 2.5 is stored as 0.25.
        /// </summary>
        private RangeF slider;

        private Control rangeSlider;
        private Control sliderContainer;

        private Control sliderLeft;
        private Control sliderRight;

        private TextBox leftInput;
        private TextBox rightInput;

        private TextConverterFloat leftConverter;
        private TextConverterFloat rightConverter;

        private SliderControl minSmoothOffset;
        private SliderControl maxSmoothOffset;

        /// <summary>
        /// `step` is the normalized change produced by moving the mouse one full control width.
        /// `stepIndex` points into zoomSteps, and `step` is recomputed from it only when the wheel
        /// is scrolled during a drag.
        /// </summary>
        private float step = 0.1f;
        private int stepIndex = 0;


        public event Action<float> OnValueChanged;
        /// <summary>
        /// The setter forwards the new bound to both text converters, so typed values follow the
        /// same range the slider maps onto.
        /// </summary>
        public float Min
        {
            get => _Min;
            set
            {
                _Min = value;
                if (leftConverter != null)
                    leftConverter.MinValue = _Min;
                if (rightConverter != null)
                    rightConverter.MinValue = _Min;
            }
        }
        float _Min;
        float _MinSmooth;

        public float Max
        {
            get => _Max;
            set
            {
                _Max = value;
                if (leftConverter != null)
                    leftConverter.MaxValue = _Max;
                if (rightConverter != null)
                    rightConverter.MaxValue = _Max;
            }
        }
        float _Max;
        float _MaxSmooth;
        /// <summary>
        /// A single value becomes the lower limit of both smoothing-offset sliders.
        /// </summary>
        public float MinSmooth
        {
            get => _MinSmooth;
            set => _MinSmooth = minSmoothOffset.Min = maxSmoothOffset.Min = value;
        }

        /// <summary>
        /// Both smoothing-offset sliders get the same upper limit.
        /// </summary>
        public float MaxSmooth
        {
            get => _MaxSmooth;
            set => _MaxSmooth = minSmoothOffset.Max = maxSmoothOffset.Max = value;
        }

        /// <summary>
        /// The steps run from coarse to fine, so a higher index gives finer dragging.
        /// </summary>
        static readonly float[] zoomSteps = new[] { 1f, 0.1f, 0.05f, 0.01f, 0.005f, 0.001f, 0.0005f, 0.00001f };

        public bool ActionOnChange { get; set; }

        /// <summary>
        /// The drag state of all three draggable parts counts, because the wheel zoom must work
        /// whichever part is held.
        /// </summary>
        private bool IsDragging => sliderLeft.IsDragged || sliderRight.IsDragged || sliderContainer.IsDragged;

        /// <summary>
        /// Falls back to an all-zero range when there is no data function or its value is not a
        /// SmoothRangeF.
        /// </summary>
        private SmoothRangeF GetData()
        {
            var data = GetFirstDataFunction(true)?.GetData();
            if (data is SmoothRangeF dataRange)
                return dataRange;
            return new SmoothRangeF(0, 0, 0, 0);
        }
        /// <summary>
        /// Does nothing when no data function is bound, so edits are then kept only in `slider`.
        /// </summary>
        private void SetData(SmoothRangeF range, bool triggerPropertyChanged)
        {
            var df = GetFirstDataFunction(true);
            if (df == null)
                return;
            df.SetData(range, triggerPropertyChanged, null);
        }

        public RangeSliderControl()
        {
            HorizontalLayoutMode = LayoutMode.Fill;
            VerticalLayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;

            // The frame uses LayoutDirection.None, so the bar and handles are placed only by the
            // margins that PositionSlider sets.
            rangeSlider = AddGet(new Control
            {
                Name = "WC_SmoothMinMaxSlider_Frame",
                StyleName = "WC_SmoothMinMaxSlider_Frame",
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Content,
                VerticalAlignment = 0,
                LayoutDirection = LayoutDirection.None,
                Margin = new Margin(0, 0, 0, 5),
            });

            sliderContainer = rangeSlider.AddGet(new Control
            {
                Name = "WC_SmoothMinMaxSlider_ContainerBackground",
                StyleName = "WC_SmoothMinMaxSlider_ContainerBackground",
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Content,
                DragEnabled = true
            });

            sliderLeft = rangeSlider.AddGet(new Control
            {
                Name = "WC_SmoothMinMaxSlider_LeftContainer",
                StyleName = "WC_SmoothMinMaxSlider_LeftContainer",
                LayoutMode = LayoutMode.Content,
                DragEnabled = true
            });

            sliderRight = rangeSlider.AddGet(new Control
            {
                Name = "WC_SmoothMinMaxSlider_RightContainer",
                StyleName = "WC_SmoothMinMaxSlider_RightContainer",
                LayoutMode = LayoutMode.Content,
                DragEnabled = true
            });

            var inputLayout = AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 0, 0, 5),
            });

            minSmoothOffset = inputLayout.AddGet(new SliderControl { InverseSlider = true });

            // Each offset slider reads the whole range, changes only its own offset and writes the
            // range back, so Min and Max stay as they were.
            minSmoothOffset.DataObjectFunc = new UIDataInfoDelegates(
                a =>
                {
                    var range = GetData();
                    range.MinSmoothOffset = (float)a;
                    SetData(range, false);
                },
                () => GetData().MinSmoothOffset,
                0,
                PropertyChangedType.Nothing);

            inputLayout.AddGet(new Control { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 10 });

            maxSmoothOffset = inputLayout.AddGet(new SliderControl());

            maxSmoothOffset.DataObjectFunc = new UIDataInfoDelegates(
                a =>
                {
                    var range = GetData();
                    range.MaxSmoothOffset = (float)a;
                    SetData(range, false);
                },
                () => GetData().MaxSmoothOffset,
                0,
                PropertyChangedType.Nothing);

            var inputsLayout = AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal
            });

            leftInput = inputsLayout.AddGet(new TextBox("", "", "")
            {
                HorizontalLayoutMode = LayoutMode.Fill
            });

            inputsLayout.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 15,
            });

            // Each offset slider's text box is moved into the value row, which gives the order:
            // left value, min offset, max offset, right value.
            inputsLayout.Add(minSmoothOffset.Textbox);
            minSmoothOffset.Textbox.HorizontalLayoutMode = LayoutMode.Fill;
            minSmoothOffset.Textbox.Margin = default;

            inputsLayout.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 5,
            });

            inputsLayout.Add(maxSmoothOffset.Textbox);
            maxSmoothOffset.Textbox.HorizontalLayoutMode = LayoutMode.Fill;
            maxSmoothOffset.Textbox.Margin = default;

            inputsLayout.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 15,
            });

            rightInput = inputsLayout.AddGet(new TextBox("", "", "")
            {
                HorizontalLayoutMode = LayoutMode.Fill
            });

            // The converters take Min and Max as they are at this moment; later changes reach them
            // through the property setters.
            leftConverter = new TextConverterFloat(Min, Max, 1f);
            leftInput.Converter = leftConverter;
            leftConverter.OnTextChanged += LeftConverter_OnTextChanged;

            rightConverter = new TextConverterFloat(Min, Max, 1f);
            rightInput.Converter = rightConverter;
            rightConverter.OnTextChanged += RightConverter_OnTextChanged;

            // All three draggable parts share the same handlers, and lastDragged tells them apart
            // inside the drag callback.
            sliderLeft.OnDragStart += Slider_OnDragStart;
            sliderLeft.OnDragEnd += Slider_OnDragEnd;
            sliderRight.OnDragStart += Slider_OnDragStart;
            sliderRight.OnDragEnd += Slider_OnDragEnd;
            sliderContainer.OnDragStart += Slider_OnDragStart;
            sliderContainer.OnDragEnd += Slider_OnDragEnd;
            OnScroll += SmoothMinMaxSlider_OnScroll;
            OnSizeChanged += SmoothMinMaxSlider_OnSizeChanged;
        }

        /// <summary>
        /// The wheel acts only during a drag, and the event is consumed there. A positive scroll
        /// lowers the index and makes dragging coarser: index 3 (0.01) scrolled by +1 becomes index
        /// 2 (0.05).
        /// </summary>
        private void SmoothMinMaxSlider_OnScroll(Control a, InputEvent b)
        {
            if (!IsDragging)
                return;
            b.Use();
            stepIndex -= (int)b.Scroll;
            stepIndex = stepIndex.Clamp(0, zoomSteps.Length - 1);
            step = zoomSteps[stepIndex];
        }

        /// <summary>
        /// Runs after each UI render while a drag is active and draws the current step in a rounded
        /// box above the dragged part.
        /// </summary>
        private void OnAfterUIRender(SkiaSharp.SKCanvas canvas)
        {
            if (lastDragged == null)
                return;

            using var p = new SkiaSharp.SKPaint
            {
                Typeface = WorldCreator.UIManager.GlobalTypeFace,
                TextSize = 13,
                TextAlign = SkiaSharp.SKTextAlign.Center,
                Color = SkiaSharp.SKColors.White,
                HintingLevel = SkiaSharp.SKPaintHinting.Full,
                SubpixelText = true,
                IsAntialias = true
            };
            var toS = lastDragged.GlobalBounds;
            // The format shows up to five decimals, so 0.00001 prints as "0.00001" and 1 prints as
            // "1".
            string text = step.ToString("0.#####", CultureInfo.InvariantCulture);
            var rect = new SkiaSharp.SKRect();
            p.MeasureText(text, ref rect);

            // The box is centred over the dragged part, with its top one text height above the
            // baseline at Top - 5. The text drawn below then sits inside it, and Inflate pads the
            // box by 6 px horizontally and 2 px vertically.
            rect.Location = new SkiaSharp.SKPoint(toS.Center.X - rect.Width * 0.5f, toS.Top - 5 - rect.Height);
            rect.Inflate(6, 2);

            p.Color = new SkiaSharp.SKColor(200, 200, 200);
            canvas.DrawRoundRect(new SkiaSharp.SKRoundRect(rect, 5), p);

            p.Color = new SkiaSharp.SKColor(0, 0, 0);
            canvas.DrawText(text, toS.Center.X, toS.Top - 5, p);
        }

        /// <summary>
        /// Removes the overlay, then writes the data once with property-change notification, which
        /// the per-move updates skip. It then puts the hidden cursor back at the centre of the
        /// dragged part.
        /// </summary>
        private void Slider_OnDragEnd(Control a, InputEvent b)
        {
            WorldCreator.OnAfterUIRender -= OnAfterUIRender;

            UpdateData(true);
            WorldCreator.UIManager.EndInvisibleMouseDrag();
            WorldCreator.UIManager.SetSystemMousePosition(lastDragged.GlobalBounds.Center);
            Focus();
        }

        Control lastDragged = null;

        private void Slider_OnDragStart(Control a, InputEvent b)
        {
            lastDragged = a;
            // The callback gets the mouse movement as v. The normalized change scales with the
            // control width and `step`: a width of 200, v.X of 50 and a step of 0.1 give 0.025.
            WorldCreator.UIManager.StartInvisibleMouseDrag(v =>
            {
                var amount = v.X / GlobalBounds.Width * step;
                if (lastDragged == sliderLeft)
                {
                    slider.Min = FloatExtensions.Saturate(slider.Min + amount);
                    // Moving the left handle past the right one pushes the right end along, so Min
                    // never exceeds Max.
                    slider.Max = Math.Max(slider.Min, slider.Max);
                }
                else if (lastDragged == sliderRight)
                {
                    slider.Max = FloatExtensions.Saturate(slider.Max + amount);
                    slider.Min = Math.Min(slider.Min, slider.Max);
                }
                else if (lastDragged == sliderContainer)
                {
                    // The bar moves both ends by the same delta, and the delta is limited so the
                    // range stays within 0..1 while keeping its width. For example, Min 0.1, Max
                    // 0.4 and an amount of -0.3 give a delta of 0.1, which results in 0 and 0.3.
                    if (amount < 0)
                    {
                        var delta = slider.Min - Math.Max(slider.Min + amount, 0);
                        slider.Min -= delta;
                        slider.Max -= delta;
                    }
                    else
                    {
                        // Here the delta is zero or negative, so subtracting it moves both ends
                        // right. Max 0.9 with an amount of 0.2 gives a delta of -0.1, which
                        // results in Max 1.
                        var delta = slider.Max - Math.Min(slider.Max + amount, 1);
                        slider.Min -= delta;
                        slider.Max -= delta;
                    }
                }
                // During the drag the data is written without notification, and the text boxes and
                // layout are refreshed on every move.
                UpdateData(false);
                UpdateTextboxes();
                PositionSlider();
                Focus();
            });
            WorldCreator.OnAfterUIRender += OnAfterUIRender;

            Focus();

        }

        /// <summary>
        /// The usable travel is the track width minus both handle widths. The right handle is
        /// offset by the left handle's width, so the two never overlap even when Min equals Max.
        /// With a 300 px track and two 10 px handles, the scale is 280; Min 0.25 gives a left
        /// margin of 70, and Max 0.75 gives a right margin of 220.
        /// </summary>
        private void PositionSlider()
        {
            var sliderArea = rangeSlider.GlobalBounds;
            var scale = sliderArea.Width - (sliderRight.GlobalBounds.Width + sliderLeft.GlobalBounds.Width);
            sliderLeft.Margin = new Margin(slider.Min * scale, 0, 0, 0);
            sliderRight.Margin = new Margin(slider.Max * scale + sliderLeft.GlobalBounds.Width, 0, 0, 0);
            // The bar spans from the centre of the left handle to the centre of the right one: in
            // the example above it starts at 75 and is 145 wide.
            sliderContainer.Margin = new Margin(sliderLeft.Margin.Left + sliderLeft.GlobalBounds.Width * 0.5f, 0, 0, 0);
            sliderContainer.AbsoluteWidth = sliderRight.Margin.Left - sliderLeft.Margin.Left - sliderRight.GlobalBounds.Width * 0.5f;
        }

        /// <summary>
        /// The text boxes show the stored data values, not the normalized ones, formatted with the
        /// invariant culture.
        /// </summary>
        private void UpdateTextboxes()
        {
            var data = GetFirstDataFunction(true)?.GetData();
            if (data is SmoothRangeF dataRange)
            {
                leftInput.Text = dataRange.Min.ToString(CultureInfo.InvariantCulture);
                rightInput.Text = dataRange.Max.ToString(CultureInfo.InvariantCulture);
            }
        }

        protected override void UpdateUI()
        {
            var data = GetFirstDataFunction(true)?.GetData();
            if (data is SmoothRangeF dataRange)
                slider = new((dataRange.Min - Min) / (Max - Min), (dataRange.Max - Min) / (Max - Min));
            UpdateTextboxes();
            PositionSlider();
            // The offset sliders refresh themselves, since their delegates read the same data.
            minSmoothOffset.UpdateControlsUI();
            maxSmoothOffset.UpdateControlsUI();
        }

        /// <summary>
        /// Converts the normalized ends back to data values, so with Min 0, Max 10 and slider.Min
        /// 0.25 the stored Min is 2.5. The smoothing offsets from the current data are kept.
        /// </summary>
        public override void UpdateData(bool propertyChanged)
        {
            var smoothRange = GetData();
            var pastRange = smoothRange;
            smoothRange.Min = Interpolate.Lerp(Min, Max, slider.Min);
            smoothRange.Max = Interpolate.Lerp(Min, Max, slider.Max);

            smoothRange.MinSmoothOffset = pastRange.MinSmoothOffset;
            smoothRange.MaxSmoothOffset = pastRange.MaxSmoothOffset;

            SetData(smoothRange, propertyChanged);
        }

        /// <summary>
        /// Normalizes the typed value. If it passes the right end, the right end is raised to
        /// match, and the data and layout are updated without notification.
        /// </summary>
        private void LeftConverter_OnTextChanged(float a)
        {
            slider.Min = (a - Min) / (Max - Min);
            if (slider.Min > slider.Max)
                slider.Max = slider.Min;

            UpdateData(false);
            PositionSlider();
        }

        /// <summary>
        /// This mirrors the left-side handler: a value below the left end pulls the left end down
        /// to match.
        /// </summary>
        private void RightConverter_OnTextChanged(float a)
        {
            slider.Max = (a - Min) / (Max - Min);
            if (slider.Max < slider.Min)
                slider.Min = slider.Max;

            UpdateData(false);
            PositionSlider();
        }

        /// <summary>
        /// Margins depend on pixel widths, so the handles are placed again whenever the control
        /// resizes.
        /// </summary>
        private void SmoothMinMaxSlider_OnSizeChanged(Control a)
        {
            PositionSlider();
        }
    }
}
