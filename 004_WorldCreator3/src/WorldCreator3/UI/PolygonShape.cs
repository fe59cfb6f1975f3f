/*
 * Draws a polygon path built from Vertices, scaled by Scale or stretched to the control on filled
 * axes. Setting Vertices rebuilds the path and stores its bounding-box size, which both
 * GetShapeSize and Render use.
 */
using System;
using System.Numerics;
using WorldCreator3.UI.Skin.Shading;
using SkiaSharp;
using Annotations;
using TextConverterRangeEditors;

namespace WorldCreator3.UI
{
	// Draws a polygon
	[Label("polygon")]
	internal class PolygonShape : UIShape
	{
		#region Variables
		private SKPath path;
		private SKPoint[] vertices;
		private Vector2 size;
		#endregion

		#region Parameters
		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Scale { get; set; }

		public SKPoint[] Vertices
		{
			get => vertices;
			set
			{
				vertices = value;
				// Null or empty input only sets the size to zero; the path keeps whatever it held
				// before.
				if (vertices == null || vertices.Length == 0)
				{
					size = new Vector2(0, 0);
					return;
				}

				path.Reset();
				Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
				Vector2 max = new Vector2(float.MinValue, float.MinValue);
				foreach(var vert in vertices)
				{
					min.X = Math.Min(vert.X, min.X);
					max.X = Math.Max(vert.X, max.X);

					min.Y = Math.Min(vert.Y, min.Y);
					max.Y = Math.Max(vert.Y, max.Y);
				}

				// The size is the bounding box's extent: vertices (2,1), (12,1) and (7,9) give 10
				// by 8. The path keeps the raw coordinates and is not shifted by min.
				size.X = max.X - min.X;
				size.Y = max.Y - min.Y;

				path.AddPoly(vertices);
			}
		}
		#endregion

		#region Shape draw functions
		protected override Vector2 GetShapeSize(Control c, UIPaint paintInfo)
		{
			return new Vector2(size.X * Scale + Padding.Width, size.Y * Scale + Padding.Height);
		}

		public override void Render(UIRenderInfo renderInfo, UIPaint paint, Control control)
		{
			if (vertices == null)
				return;

			SKPaint paintObj = paint.Paint;
			SKRect rect = AlignToControl(control, paint);

			renderInfo.Canvas.Save();
			SKMatrix scaledMatrix = new SKMatrix();
			// Each axis has its own factor. A filled axis stretches to the rect; otherwise the
			// factor is Scale. For example, size.X 10 with Scale 2 gives 2, and filling a rect 50
			// wide gives 5. SetMatrix replaces the canvas transform instead of combining with it.
			scaledMatrix.SetScaleTranslate((Fill.HasFlag(FillDimension.Horizontal) ? rect.Width : size.X * Scale) / size.X, (Fill.HasFlag(FillDimension.Vertical) ? rect.Height : size.Y * Scale) / size.Y, rect.Left, rect.Top);
			renderInfo.Canvas.SetMatrix(scaledMatrix);
			renderInfo.Canvas.DrawPath(path, paintObj);

			renderInfo.Canvas.Restore();
		}
		#endregion
	}
}
