/*
 * A drag-to-edit float field. While the mouse is held, the pointer is hidden and horizontal
 * movement becomes value changes scaled by the current step, and the wheel picks a coarser or
 * finer step from a fixed table. Each movement writes the value to the first data function without
 * an undo entry and refreshes the text. Releasing commits once with the undo flag, puts the system
 * cursor back where the drag began, and removes the step label drawn above the control.
 */
namespace App.Controls.Slider
{
    internal sealed class FloatSlider : WorldCreator3.UI.Control
    {
        private float value;
		private float step;
		private int stepIndex;
		private System.Numerics.Vector2 dragStartMousePosition;

        /// <summary>
        /// Min and Max bound every drag change; as auto-properties they are both 0 until set.
        /// </summary>
        public float Min { get; set; }

        public float Max { get; set; }

		/// <summary>
		/// Step sizes from coarse to fine; stepIndex selects one and starts at 1, so a new slider
		/// moves 0.1 per unit of mouse movement.
		/// </summary>
		private static readonly float[] Steps;

        public FloatSlider()
        {
            this.stepIndex = 1;
            base.OnDragStart += new System.Action<WorldCreator3.UI.Control, WorldCreator3.UI.InputEvent>(this.HandleDragStart);
            base.OnDragEnd += new System.Action<WorldCreator3.UI.Control, WorldCreator3.UI.InputEvent>(this.HandleDragEnd);
            this.LayoutMode = WorldCreator3.UI.LayoutMode.Content;
            base.OnScroll += new System.Action<WorldCreator3.UI.Control, WorldCreator3.UI.InputEvent>(this.HandleScroll);
            this.Cursor = Veldrid.Sdl2.SDL_SystemCursor.SizeWE;
            this.DragEnabled = true;
            this.Selectable = true;
            this.HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Absolute;
            this.VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Content;
            this.AbsoluteWidth = 50f;
            this.StyleName = Strings2.StringLookup.Decode2(-904732437 ^ -904724959);
            this.UpdateStep();
        }

        /// <summary>
        /// Drawn after the UI each frame during a drag: the label is measured, centered on the
        /// control, lifted 5 pixels above its top, padded by 6 and 2 pixels into a light grey
        /// rounded box, then written in black on that same baseline.
        /// </summary>
        private void DrawStepOverlay(SkiaSharp.SKCanvas canvas)
        {
            SkiaSharp.SKPaint paint = new SkiaSharp.SKPaint()
            {
                Typeface = WorldCreator3.WorldCreator.UIManager.GlobalTypeFace,
                TextSize = 13f,
                TextAlign = SkiaSharp.SKTextAlign.Center,
                Color = SkiaSharp.SKColors.White,
                HintingLevel = SkiaSharp.SKPaintHinting.Full,
                SubpixelText = true,
                IsAntialias = true
            };
            try
            {
                WorldCreator3.Core.Types.RectF bounds = base.GlobalBounds;
                string label = this.step.ToString(Strings2.StringLookup.Decode2(964368101 ^ 964378215), System.Globalization.CultureInfo.InvariantCulture);
                SkiaSharp.SKRect rect = default(SkiaSharp.SKRect);
                paint.MeasureText(label, ref rect);
                rect.Location = new SkiaSharp.SKPoint(bounds.Center.X - rect.Width * 0.5f, bounds.Top - 5f - rect.Height);
                rect.Inflate(6f, 2f);
                paint.Color = new SkiaSharp.SKColor(200, 200, 200);
                canvas.DrawRoundRect(new SkiaSharp.SKRoundRect(rect, 5f), paint);
                paint.Color = new SkiaSharp.SKColor(0, 0, 0);
                canvas.DrawText(label, bounds.Center.X, bounds.Top - 5f, paint);
            }
            finally
            {
                paint?.Dispose();
            }
        }

        private void UpdateStep()
        {
            this.step = FloatSlider.Steps[this.stepIndex];
        }

        private void HandleScroll(WorldCreator3.UI.Control sender, WorldCreator3.UI.InputEvent e)
        {
            if (this.IsDragged)
            {
                e.Use();
                // Wheel up lowers the index toward larger steps: from index 2 (0.05) one notch up
                // gives index 1 (0.1); the index is then held within the table's 8 entries, 0 to
                // 7.
                this.stepIndex -= (int)e.Scroll;
                this.stepIndex = WorldCreator3.Util.Extensions.IntExtensions.Clamp(this.stepIndex, 0, FloatSlider.Steps.Length - 1);
                this.UpdateStep();
            }
        }

        private void HandleDragEnd(WorldCreator3.UI.Control sender, WorldCreator3.UI.InputEvent e)
        {
            this.UpdateData(true);
            WorldCreator3.WorldCreator.UIManager.EndInvisibleMouseDrag();
            WorldCreator3.WorldCreator.UIManager.SetSystemMousePosition(this.dragStartMousePosition);
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in HandleDragStart.
            WorldCreator3.WorldCreator.OnAfterUIRender -= new System.Action<SkiaSharp.SKCanvas>(this.DrawStepOverlay);
        }

        private void HandleDragStart(WorldCreator3.UI.Control sender, WorldCreator3.UI.InputEvent e)
        {
            WorldCreator3.WorldCreator.UIManager.StartInvisibleMouseDrag(new System.Action<System.Numerics.Vector2>(this.HandleMouseDelta));
            this.dragStartMousePosition = e.MousePosition;
            WorldCreator3.WorldCreator.OnAfterUIRender += new System.Action<SkiaSharp.SKCanvas>(this.DrawStepOverlay);
        }

        private void HandleMouseDelta(System.Numerics.Vector2 delta)
        {
            // For example, with value 2, delta.X 3 and step 0.05 the sum is 2.15. That sum is
            // passed with Min and Max to ClampToBounds.
            this.value = Dispatch.FloatExtensions.ClampToBounds(this.value + delta.X * this.step, this.Min, this.Max);
            this.UpdateData(false);
            // UpdateUI reads the bound value back, so if the data function stores something other
            // than the value sent, the next delta builds on that stored value.
            this.UpdateUI();
        }

        protected override void UpdateUI()
        {
            float data = default;
            object c = GetFirstDataFunction(true)?.GetData();
            if (c is float)
            {
                data = (float)c;
                this.value = data;
            }
            this.Text = this.value.ToString(Strings2.StringLookup.Decode2(unchecked(-(-1819181894)) ^ 1819191836), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void UpdateData(bool a)
        {
            GetFirstDataFunction(true)?.SetData(this.value, a, null);
        }

        static FloatSlider()
        {
            // Runs before any instance constructor, so UpdateStep in the constructor always finds
            // the table filled.
            FloatSlider.Steps = new float[]
            {
                1f,
                0.1f,
                0.05f,
                0.01f,
                0.005f,
                0.001f,
                0.0005f,
                0.00001f
            };
        }
    }
}
