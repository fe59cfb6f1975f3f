/*
 * Edits one float or int data value as a horizontal slider with a text box beside it, keeping a
 * normalized 0..1 `value` that maps linearly onto Min..Max. A press jumps the handle to the cursor
 * and starts an invisible-mouse drag, whose movements add small amounts scaled by a sensitivity
 * that the scroll wheel changes while dragging. A tooltip drawn after the UI shows that
 * sensitivity during the drag, and drag end sends a final update and puts the cursor back on the
 * handle. `UpdateUI` reads the bound data, picks int or float mode and installs a matching text
 * converter, whose edits flow back through `UpdateData`.
 */
using System;
using System.Globalization;
using System.Numerics;
using SkiaSharp;
using WorldCreator3;
using WorldCreator3.Settings;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Core.Types;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util.Helpers;
using FloatExtensions = Dispatch.FloatExtensions;
using TextBox = TextInput.TextBox;

namespace Settings.Sliders {
	using WorldCreator = WorldCreator3.WorldCreator;

	internal sealed class SliderControl : Control {
		private float value;
		private Control mouseSlider, mouseSliderBackground, mouseSliderForeground;
		private TextBox input = null;
		public WorldCreator3.UI.Control Textbox => input;
		public event Action<float> ValueChanged;
		public float Min { get; set; }
		public float Max { get; set; }
		public bool InverseSlider {
			get;
			set;
		}
		public bool ActionOnChange {
			get;
			set;
		}
		/// <summary>
		/// Example: `value` 0.25 with Min 0 and Max 8 gives 2.
		/// </summary>
		public float Value => value * (Max - Min) + Min;
		public SliderControl() {
			sensitivity = 0.1f;
			sensitivityIndex = 0;
			HorizontalLayoutMode = LayoutMode.Fill;
			VerticalLayoutMode = LayoutMode.Shrink;
			LayoutDirection = LayoutDirection.Horizontal;
			mouseSlider = AddGet<Control>(new Control { Name = "MouseSlider", StyleName = "MouseSlider", HorizontalLayoutMode = LayoutMode.Fill, LayoutDirection = LayoutDirection.None, VerticalLayoutMode = LayoutMode.Content, VerticalAlignment = 0 });
			mouseSliderForeground = mouseSlider.AddGet<Control>(new Control { Name = "MouseSliderForeground", StyleName = "MouseSliderFill", HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Content });
			mouseSliderBackground = mouseSlider.AddGet<Control>(new Control { Name = "MouseSliderBackground", StyleName = "MouseSliderHandle", LayoutMode = LayoutMode.Content, DragEnabled = true });
			input = AddGet<TextBox>(new TextBox("0.0", "CenteredTextbox", "TextboxInputMouseSlider") { HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 40, Margin = new Margin(5, 0, 0, 0) });
			mouseSlider.OnMouseDown += OnMouseSliderMouseDown;
			mouseSliderBackground.OnDragStart += OnMouseSliderDragStart;
			mouseSliderBackground.OnDragEnd += OnMouseSliderDragEnd;
			OnScroll += MouseSliderScroll;
			OnSizeChanged += MouseSliderSizeChanged;
		}
		/// <summary>
		/// Maps a normalized position to the rounded data value; with Min 0 and Max 10, 0.34
		/// becomes 3.4, which rounds to 3.
		/// </summary>
		int GetIndex(float a) => FloatExtensions.RoundInt(Interpolate.Lerp(Min, Max, FloatExtensions.Saturate(a)));
		private void MouseSliderScroll(Control a, InputEvent b) {
			if (mouseSliderBackground.IsDragged) {
				b.Use();
				// Scrolling up lowers the index toward coarser steps (index 0 is 1), and scrolling
				// down moves toward finer ones.
				sensitivityIndex -= (int)b.Scroll;
				sensitivityIndex = sensitivityIndex.Clamp(0, steps.Length - 1);
				sensitivity = steps[sensitivityIndex];
			}
		}
		private void OnMouseSliderMouseDown(Control a, InputEvent b) {
			RectF parent = mouseSlider.GlobalBounds;
			// Centres the handle on the cursor, clamped to the track; example: track 200 wide,
			// handle 20, click 110 from the left gives rel 100 and `value` 100/180 ≈ 0.556.
			float rel = FloatExtensions.Clamp(b.MousePosition.X - parent.Left - (mouseSliderBackground.GlobalBounds.Width * 0.5f), 0, parent.Width - mouseSliderBackground.GlobalBounds.Width);
			value = FloatExtensions.Saturate(rel / (parent.Width - mouseSliderBackground.GlobalBounds.Width));
			if (InverseSlider) value = 1 - value;
			Focus();
			UpdateData(false);
			UpdateUI();
			mouseSliderBackground.StartDrag(b);
			// The tooltip is subscribed here and unsubscribed in the drag-end handler.
			WorldCreator.OnAfterUIRender += MouseSliderTooltipDraw;
		}

		private void MouseSliderTooltipDraw(SKCanvas c) {
			if (!mouseSliderBackground.IsDragged)return;
			SKPaint p = new SKPaint {
				Typeface = WorldCreator.UIManager.GlobalTypeFace,
				TextSize = 13,
				TextAlign = SKTextAlign.Center,
				Color = SKColors.White,
				HintingLevel = SKPaintHinting.Full,
				SubpixelText = true,
				IsAntialias = true
			};
			try {
				RectF parent = mouseSliderBackground.GlobalBounds;
				string s = sensitivity.ToString("R", CultureInfo.InvariantCulture);
				SKRect rrect = new SKRect();
				p.MeasureText(s, ref rrect);
				// Places the measured text box centred over the handle, 5 pixels above its top,
				// before padding it by 6 and 2.
				rrect.Location = new SKPoint(parent.Center.X - rrect.Width * 0.5f, parent.Top - 5 - rrect.Height);
				rrect.Inflate(6, 2);
				p.Color = new SKColor(200, 200, 200);
				c.DrawRoundRect(new SKRoundRect(rrect, 5), p);
				p.Color = new SKColor(0, 0, 0);
				c.DrawText(s, parent.Center.X, parent.Top - 5, p);
			} finally {
				p?.Dispose();
			}
		}

		private void OnMouseSliderDragEnd(Control a, InputEvent b) {
			WorldCreator.OnAfterUIRender -= MouseSliderTooltipDraw;
			UpdateData(true);
			WorldCreator.UIManager.EndInvisibleMouseDrag();
			// After the hidden-cursor drag, the system cursor reappears over the handle's new
			// position.
			WorldCreator.UIManager.SetSystemMousePosition(mouseSliderBackground.GlobalBounds.Center);
			Focus();
		}

		private void OnMouseSliderDragStart(Control a, InputEvent b) {
			WorldCreator.UIManager.StartInvisibleMouseDrag(MouseSliderDrag);
		}

		private void MouseSliderDrag(Vector2 pos) {
			// Each call's X is added as a relative move, taken as a fraction of the control width
			// times the sensitivity; example: 50 on a 500-wide control at 0.1 adds 0.01.
			float valueChange = (pos.X / GlobalBounds.Width) * sensitivity;
			if (InverseSlider) valueChange = -valueChange;
			// For integer data with ActionOnChange, value accumulates every move and data changes
			// only when value lands on a different integer; such a change is sent as final.
			if (usedInt && ActionOnChange) {
				int index = GetIndex(value);
				value = FloatExtensions.Saturate(value + valueChange);
				// Example: Min 0, Max 10, `value` 0.34 (index 3) moving to 0.36 (index 4) sends a
				// final update.
				if (index != GetIndex(value)) {
					UpdateData(true);
				}
			} else {
				value = FloatExtensions.Saturate(value + valueChange);
				UpdateData(false);
			}
			UpdateTextbox();
			UpdateMouseSliderUI();
			Focus();
		}

		private void UpdateMouseSliderUI() {
			float visualValue = value;
			if (usedInt)
				visualValue = FloatExtensions.RoundInt(visualValue * (Max - Min)) / (Max - Min);
			// The bar spans only the track width minus the handle width, so the handle never runs
			// past the track's end.
			float width = visualValue * (mouseSlider.GlobalBounds.Width - mouseSliderBackground.GlobalBounds.Width);
			mouseSliderForeground.AbsoluteWidth = width;
			if (InverseSlider) {
				mouseSliderForeground.StyleName = "MouseSliderForeground";
				mouseSliderForeground.Alignment = Alignment.Right;
				// When inverted, the bar grows from the right and the handle's left margin mirrors
				// the normal position.
				mouseSliderForeground.AbsoluteWidth += mouseSliderBackground.GlobalBounds.Width / 2;
				mouseSliderBackground.Margin = new Margin(mouseSlider.GlobalBounds.Width - mouseSliderBackground.GlobalBounds.Width - width, 0, 0, 0);
			} else {
				mouseSliderForeground.StyleName = "MouseSliderFill";
				mouseSliderForeground.Alignment = Alignment.Left;
				mouseSliderBackground.Margin = new Margin(width, 0, 0, 0);
			}
		}

		private void UpdateTextbox() {
			// Float data is checked before int; for any other type the text is left unchanged.
			if (GetFirstDataFunction(true)?.GetData() is float f) {
				input.Text = f.ToString("R", CultureInfo.InvariantCulture);
			} else {
				if (GetFirstDataFunction(true)?.GetData() is int i) {
					input.Text = i.ToString(CultureInfo.InvariantCulture);
				}
			}
		}
		protected override void UpdateUI() {
			// A float `MaxValue` custom property overrides Max before the value is normalized.
			if (GetCustomProperty(WorldCreator3.Properties.Strings.CustomControls.MaxValue, false) is float max) Max = max;
			if (GetFirstDataFunction(true)?.GetData() is float f) {
				value = (f - Min) / (Max - Min);
				usedInt = false;
				TextConverterFloat ts = new TextConverterFloat(Min, Max, 1);
				// Each call installs a new converter and subscribes its text handler.
				input.Converter = ts;
				ts.OnTextChanged += OnFloatTextChanged;
			} else {
				if (GetFirstDataFunction(true)?.GetData() is int i) {
					value = (i - Min) / (Max - Min);
					usedInt = true;
					TextConverterInt ts = new TextConverterInt(FloatExtensions.RoundInt(Min), FloatExtensions.RoundInt(Max));
					input.Converter = ts;
					ts.OnTextChanged += OnIntTextChanged;
				}
			}
			UpdateTextbox();
			UpdateMouseSliderUI();
		}

		public override void UpdateData(bool isFinal) {
			// Clamps first so values normalized from out-of-range data or text are limited to
			// Min..Max; int data is rounded before it is written.
			value = FloatExtensions.Saturate(value);
			float val = Interpolate.Lerp(Min, Max, value);
			if (usedInt)
				GetFirstDataFunction(true)?.SetData(FloatExtensions.RoundInt(val), isFinal, null);
			else
				GetFirstDataFunction(true)?.SetData(val, isFinal, null);
		}

		/// <summary>
		/// Ordered from coarsest to finest; `sensitivityIndex` selects one.
		/// </summary>
		private static readonly float[] steps = new float[] { 1, 0.1f, 0.05f, 0.01f, 0.005f, 0.001f, 0.0005f, 0.00001f };
		/// <summary>
		/// Starts at 0.1 from the constructor; after any scroll during a drag, it equals
		/// `steps[sensitivityIndex]`.
		/// </summary>
		float sensitivity;
		int sensitivityIndex;
		/// <summary>
		/// Set by `UpdateUI` from the bound data's type; it drives rounding in `UpdateData` and
		/// snapping in `UpdateMouseSliderUI`.
		/// </summary>
		bool usedInt;
		private void MouseSliderSizeChanged(WorldCreator3.UI.Control a) => UpdateMouseSliderUI();
		/// <summary>
		/// Called by the int converter; it renormalizes the typed number and sends a non-final
		/// update.
		/// </summary>
		void OnIntTextChanged(int a) {
			value = (a - Min) / (Max - Min);
			UpdateData(false);
			UpdateMouseSliderUI();
		}
		void OnFloatTextChanged(float a) {
			value = (a - Min) / (Max - Min);
			UpdateData(false);
			UpdateMouseSliderUI();
		}
	}
}
