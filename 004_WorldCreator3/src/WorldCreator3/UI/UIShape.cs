/*
 * Base class for skin shapes. Each subclass reports a natural size and draws itself, while this
 * class turns that size into a drawing rect inside a control. GetSize adds margin on unfilled axes
 * and reports 0 on filled ones. AlignToControl places that size by Alignment, stretches filled
 * axes to the bounds minus the margin, then applies Offset and trims Padding.
 */
using System;
using SkiaSharp;
using System.Numerics;
using WorldCreator3.UI.Skin;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util.Extensions;
using Dispatch;
using EnumMapping;
using EnumEditors;
using MarginEditors;
using SkPointEditors;
using BoolEditors;

namespace WorldCreator3.UI
{
	public abstract class UIShape
	{
		#region Rendering
		protected abstract Vector2 GetShapeSize(Control c, UIPaint paintInfo);
		public abstract void Render(UIRenderInfo renderInfo, UIPaint paintInfo, Control control);
		#endregion

		#region Parameters
		[EnumEditor(null)]
		public FillDimension Fill { get; set; }

		[EnumEditor(null)]
		public Alignment Alignment { get; set; }

		[MarginEditor(null)]
		public Margin Margin { get; set; }

		[MarginEditor(null)]
		public Margin Padding { get; set; }

		[SkPointEditor(null)]
		public SKPoint Offset { get; set; }

		[BoolEditor(null)]
		public bool UseClippedBounds { get; set; }
		#endregion

		#region Functions
		private void Align(ref SKRect toAlign, ref SKRect container)
		{
			// A component of -1, 0 or 1 becomes a factor of 0, 0.5 or 1 between the container's
			// start and the last position where the shape still fits.
			Vector2 alignment = (MappingExtensions.ToVector(this.Alignment) * new Vector2(0.5f)) + new Vector2(0.5f);

			Vector2 min = new Vector2(container.Left, container.Top);
			// Clamping keeps a shape that is too large at the start edge: a shape 120 wide in
			// bounds from 0 to 100 gets max 0, not -20.
			Vector2 max = new Vector2(MathF.Max(container.Right - toAlign.Width, container.Left), MathF.Max(container.Bottom - toAlign.Height, container.Top));

			toAlign.Location = new SKPoint(
				FloatExtensions.InterpolateFrom(min.X, max.X, alignment.X),
				FloatExtensions.InterpolateFrom(min.Y, max.Y, alignment.Y));
		}

		protected SKRect AlignToControl(Control control, UIPaint paintInfo)
		{
			SKRect skiaGlobalBounds = UseClippedBounds ? control.GlobalBoundsClipped.ToSkiaRect() : control.GlobalBounds.ToSkiaRect();
			Vector2 objSize = GetSize(control, paintInfo);
			SKRect aligned = new SKRect(0, 0, objSize.X, objSize.Y);
			Align(ref aligned, ref skiaGlobalBounds);

			// The margin is applied here only on filled axes; on unfilled axes it is already part
			// of the size from GetSize.
			SKRect margin = skiaGlobalBounds.RemoveMargin(this.Margin);

			if (!this.Fill.HasFlag(FillDimension.Horizontal))
			{
				skiaGlobalBounds.Left = aligned.Left;
				skiaGlobalBounds.Right = aligned.Right;
			}
			else
			{
				skiaGlobalBounds.Left = margin.Left;
				skiaGlobalBounds.Right = margin.Right;
			}
			if (!this.Fill.HasFlag(FillDimension.Vertical))
			{
				skiaGlobalBounds.Top = aligned.Top;
				skiaGlobalBounds.Bottom = aligned.Bottom;
			}
			else
			{
				skiaGlobalBounds.Top = margin.Top;
				skiaGlobalBounds.Bottom = margin.Bottom;
			}

			skiaGlobalBounds.Location += new SKPoint(Offset.X, Offset.Y);
			skiaGlobalBounds.Left += Padding.Left;
			skiaGlobalBounds.Top += Padding.Top;
			skiaGlobalBounds.Bottom -= Padding.Bottom;
			skiaGlobalBounds.Right -= Padding.Right;

			return skiaGlobalBounds;
		}

		public Vector2 GetSize(Control c, UIPaint paintInfo)
		{
			Vector2 shapeSize = GetShapeSize(c, paintInfo);
			// A filled axis asks for 0 because it is stretched to the control, and a negative
			// margin total adds nothing.
			Vector2 intendedSize = new Vector2((this.Fill.HasFlag(FillDimension.Horizontal) ? 0 : shapeSize.X + MathF.Max(this.Margin.Width, 0)), (this.Fill.HasFlag(FillDimension.Vertical) ? 0 : shapeSize.Y + MathF.Max(this.Margin.Height, 0)));
			return intendedSize;
		}
		#endregion
	}
}
