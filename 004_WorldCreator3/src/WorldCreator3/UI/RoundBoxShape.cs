/*
 * Draws a rectangle whose four corners can each have their own radius, taken from the Roundness
 * margin. The size is Width and Height plus padding. Render builds the outline at the aligned
 * rect's origin and caches it in SkiaBufferManager, keyed by a hash of the radii and the size.
 */
using System;
using System.Numerics;
using WorldCreator3.UI.Skin.Shading;
using SkiaSharp;
using Annotations;
using MarginEditors;
using TextConverterRangeEditors;

namespace WorldCreator3.UI
{
	// Draws a box with round corners
	[Label("roundbox")]
	internal class RoundBoxShape : UIShape
	{
		#region Parameters
		[MarginEditor(null)]
		public Margin Roundness { get; set; }

		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Width { get; set; }

		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Height { get; set; }
		#endregion

		#region Constructor
		public RoundBoxShape() : base()
		{

		}
		public RoundBoxShape(float roundness = 0, float width = 0, float height = 0) : base()
		{
			Roundness = new Margin(roundness);
			Width = width;
			Height = height;
		}
		#endregion

		#region Shape draw functions
		protected override Vector2 GetShapeSize(Control c, UIPaint paintInfo)
		{
			return new Vector2(Width + Padding.Width, Height + Padding.Height);
		}

		public override void Render(UIRenderInfo renderInfo, UIPaint paint, Control control)
		{
			SKPaint paintObj = paint.Paint;
			SKRect rect = AlignToControl(control, paint);

			renderInfo.Canvas.Save();
			renderInfo.Canvas.Translate(rect.Left, rect.Top);

			// The margin sides serve as corner radii: Top for top-right, Right for bottom-right,
			// Bottom for bottom-left and Left for top-left.
			float left = Roundness.Left;
			float right = Roundness.Right;
			float top = Roundness.Top;
			float bottom = Roundness.Bottom;
			float width = rect.Width;
			float height = rect.Height;

			int hash = HashCode.Combine(left, right, top, bottom, width, height);
			if(!SkiaBufferManager.Get(hash, out SKPath path))
			{
				path = new SKPath();
				// Traces the outline clockwise from the top edge. For 100 by 40 with every radius
				// 5, it runs (95,0), arcs to (100,5), goes down to (100,35), arcs to (95,40), goes
				// left to (5,40), arcs to (0,35), goes up to (0,5) and arcs to (5,0).
				path.MoveTo(width - top, 0);
				path.ArcTo(width, 0, width, top, top);
				path.RLineTo(0, height - (right + top));
				path.ArcTo(width, height, width - right, height, right);
				path.RLineTo(-(width - (right + bottom)), 0);
				path.ArcTo(0, height, 0, height - bottom, bottom);
				path.RLineTo(0, -(height - (bottom + left)));
				path.ArcTo(0, 0, left, 0, left);
				path.Close();

				SkiaBufferManager.Add(hash, path);
			}

			renderInfo.Canvas.DrawPath(path, paintObj);

			renderInfo.Canvas.Restore();
		}
		#endregion
	}
}
