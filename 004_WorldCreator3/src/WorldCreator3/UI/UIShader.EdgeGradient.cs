/*
 * Holds the UIShader contract and three gradient shaders. Each one turns editor-tagged properties
 * into a SkiaSharp shader. CreateSKShader reads values that ApplyControl derives from the
 * control's size, so ApplyControl must be called with the target control first. When a needed
 * gradient is null, CreateSKShader returns a solid green shader instead. EdgeGradient joins three
 * gradients into one vertical linear gradient and keeps its color and position arrays while the
 * total stop count stays the same.
 */
using System;
using WorldCreator3.UI.Skin.Shading;
using SkiaSharp;
using Annotations;
using GradientEditors;
using TextConverterRangeEditors;
using SkPointEditors;
using BoolEditors;
using EnumEditors;

namespace WorldCreator3.UI
{
	public abstract class UIShader
	{
		protected UIShader()
		{
		}

		public abstract SKShader CreateSKShader();
		public abstract bool ApplyControl(Control control);
	}
	[Label("EdgeGradient")]
	class UIShaderEdgeGradient : UIShader
	{
		[GradientEditor(null)]
		public UIGradient TopGradient { get; set; }
		[GradientEditor(null)]
		public UIGradient CenterGradient { get; set; }
		[GradientEditor(null)]
		public UIGradient BottomGradient { get; set; }

		[FloatRangeEditor(0f, 1024f, null)]
		public float TopSize { get; set; }
		[FloatRangeEditor(0f, 1024f, null)]
		public float BottomSize { get; set; }

		public override SKShader CreateSKShader()
		{
			
			if (TopGradient == null || BottomGradient == null || CenterGradient == null)
				return SKShader.CreateColor(SKColors.Green);

			// The stop arrays hold every stop of all three gradients: top first, then center, then
			// bottom.
			int count = TopGradient.Count + CenterGradient.Count + BottomGradient.Count;
			// New arrays are made only when the total stop count changes, so repeated calls with
			// the same gradients fill the same arrays.
			if (positionData == null || count != positionData.Length)
			{
				positionData = new float[count];
				colorData = new SKColor[count];
			}

			for (int i = 0; i < TopGradient.Count; i++)
			{
				colorData[i] = TopGradient.GetColor(i);
				// A top stop's 0..1 position is scaled into the first TopSize pixels; with TopSize
				// 20 and height 100, position 0.5 becomes 0.1.
				positionData[i] = TopGradient.GetPosition(i) * TopSize / height;
			}

			int baseIndex = TopGradient.Count;
			for (int i = 0; i < CenterGradient.Count; i++)
			{
				colorData[baseIndex + i] = CenterGradient.GetColor(i);
				// Center stops span from TopSize to height minus BottomSize; with TopSize 20,
				// BottomSize 30 and height 100, position 0.5 gives (0.5*50+20)/100 = 0.45.
				positionData[baseIndex + i] = (CenterGradient.GetPosition(i) * (height - (TopSize + BottomSize)) + TopSize) / height;
			}

			baseIndex += CenterGradient.Count;
			for (int i = 0; i < BottomGradient.Count; i++)
			{
				colorData[baseIndex + i] = BottomGradient.GetColor(i);
				// Bottom stops fill the last BottomSize pixels; with BottomSize 30 and height 100,
				// position 0 gives 0.7 and position 1 gives 1.0.
				positionData[baseIndex + i] = (BottomGradient.GetPosition(i) * BottomSize + (height - BottomSize)) / height;
			}

			// The gradient runs straight down from y 0 to the control height, and Clamp repeats
			// the end colors outside that range.
			return SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, height), colorData, positionData, SKShaderTileMode.Clamp);
		}

		public override bool ApplyControl(Control control)
		{
			// Only the height is kept, and it is read later by CreateSKShader; this override
			// returns true in every case.
			height = control.GlobalBounds.Height;
			return true;
		}

		private float height;
		private float[] positionData;
		private SKColor[] colorData;
	}

	[Label("LinearGradient")]
	partial class UIShaderLinearGradient : UIShader
	{
		[SkPointEditor(null)]
		public SKPoint Start { get; set; }
		[SkPointEditor(null)]
		public SKPoint End { get; set; }

		[BoolEditor(null)]
		public bool RelativeToControlSize { get; set; }

		[EnumEditor(null)]
		public SKShaderTileMode TileMode { get; set; }

		[GradientEditor(null)]
		public UIGradient Gradient { get; set; } = null;

		/// <summary>
		/// Uses Clamp as the tile mode.
		/// </summary>
		public UIShaderLinearGradient(SKPoint start, SKPoint end, UIGradient gradient) : this(start, end, SKShaderTileMode.Clamp, gradient)
		{
		}

		public override SKShader CreateSKShader()
		{
			if (Gradient == null)
				return SKShader.CreateColor(SKColors.Green);
			// In relative mode the points come from the last ApplyControl call, not straight from
			// Start and End.
			if (RelativeToControlSize)
				return SKShader.CreateLinearGradient(relativeStart, relativeEnd, Gradient.GetColorArray(), Gradient.GetPositionArray(), TileMode);
			else
				return SKShader.CreateLinearGradient(Start, End, Gradient.GetColorArray(), Gradient.GetPositionArray(), TileMode);
        }

		public override bool ApplyControl(Control control)
		{
			// Returns false in absolute mode and leaves the cached relative points unchanged.
			if (!RelativeToControlSize)
				return false;

			float cw = control.GlobalBounds.Width;
			float ch = control.GlobalBounds.Height;

			// Start and End are read as percentages of the control's size; with Start (50, 0) and
			// width 200, the x becomes 100.
			relativeStart = new SKPoint(Start.X / 100 * cw, Start.Y / 100 * ch);
			relativeEnd = new SKPoint(End.X / 100 * cw, End.Y / 100 * ch);
			return true;
		}

		private SKPoint relativeStart;
		private SKPoint relativeEnd;
	}

	[Label("RadialGradient")]
	class UIShaderRadialGradient : UIShader
	{
		[SkPointEditor(null)]
		public SKPoint Center{ get; set; }
		[FloatRangeEditor(0f, float.MaxValue, null)]
		public float Radius{ get; set; }

		[BoolEditor(null)]
		public bool RelativeToControlSize { get; set; }

		[EnumEditor(null)]
		public SKShaderTileMode TileMode { get; set; }

		[GradientEditor(null)]
		public UIGradient Gradient { get; set; } = null;

		public override SKShader CreateSKShader()
		{
			if(Gradient == null)
				return SKShader.CreateColor(SKColors.Green);
			// In relative mode the center and radius come from the last ApplyControl call.
			if(RelativeToControlSize)
				return SKShader.CreateRadialGradient(relativeCenter, relativeRadius, Gradient.GetColorArray(), Gradient.GetPositionArray(), TileMode);
			else
				return SKShader.CreateRadialGradient(Center, Radius, Gradient.GetColorArray(), Gradient.GetPositionArray(), TileMode);
        }
        public override bool ApplyControl(Control control)
		{
			if (!RelativeToControlSize)
				return false;

			float cw = control.GlobalBounds.Width;
			float ch = control.GlobalBounds.Height;

			// Center is read as percentages of the control's width and height.
			relativeCenter = new SKPoint (Center.X / 100f * cw, Center.Y / 100f * ch);
			// Radius is a percentage of half the larger side; with width 200, height 100 and
			// Radius 50, this gives 200*0.5*0.5 = 50.
			relativeRadius = MathF.Max(cw, ch) * 0.5f * (Radius * 0.01f);
			return true;
		}

		private SKPoint relativeCenter;
		private float relativeRadius;
	}


	/// <summary>
	/// Pairs one gradient stop's color with its position.
	/// </summary>
	internal struct UIGradientElement
	{
		public UIGradientElement(SKColor color, float position)
		{
			Color = color;
			Position = position;
		}
		public SKColor Color;
		public float Position;
	}
}
