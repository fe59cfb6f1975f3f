/*
 * Draws the control's own IconShape path rather than a path held by the shape; Width and Height
 * only set the size given to layout.
 */
using System.Numerics;
using WorldCreator3.UI.Skin.Shading;
using SkiaSharp;
using Annotations;
using TextConverterRangeEditors;

namespace WorldCreator3.UI
{
	// Draws a svg
	[Label("svg")]
	internal class SVGShape : UIShape
	{
		#region Parameters
		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Width { get; set; }

		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Height { get; set; }
		#endregion

		#region Constructor
		public SVGShape() : base()
		{

		}
		public SVGShape(float width = 0, float height = 0) : base()
		{
			Width = width;
			Height = height;
		}
		#endregion

		#region Function
		protected override Vector2 GetShapeSize(Control c, UIPaint paintInfo)
		{
			return new Vector2(Width + Padding.Width, Height + Padding.Height);
		}
		#endregion

		#region Shape draw functions
		public override void Render(UIRenderInfo renderInfo, UIPaint paint, Control control)
		{
			// A control without an icon path draws nothing.
			if (control.IconShape == null)
				return;

			SKPaint paintObj = paint.Paint;
			SKRect rect = AlignToControl(control, paint);

			renderInfo.Canvas.Save();
			renderInfo.Canvas.Translate(rect.Left, rect.Top);
			// Scaling by the rect's size maps a path laid out in 0-to-1 coordinates onto the rect:
			// a point at (0.5, 0.5) on a 24 by 24 rect lands at its centre.
			renderInfo.Canvas.Scale(rect.Width, rect.Height);
			rect.Location = default;
			
			renderInfo.Canvas.DrawPath(control.IconShape, paintObj);
			
			renderInfo.Canvas.Restore();
		}
		#endregion
	}
}
