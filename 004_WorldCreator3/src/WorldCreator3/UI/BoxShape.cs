/*
 * Describes a sharp or rounded rectangle with a fixed Width and Height. GetShapeSize gives that
 * size plus padding to UIShape, whose AlignToControl turns it into a rect inside the control.
 * Render then draws that rect with the shading's paint.
 */
using System.Numerics;
using WorldCreator3.UI.Skin.Shading;
using SkiaSharp;
using Annotations;
using TextConverterRangeEditors;

namespace WorldCreator3.UI
{
	// Draws a box
	[Label("box")]
	internal class BoxShape : UIShape
	{
		#region Parameters
		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Roundness { get; set; }

		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Width { get; set; }

		[FloatRangeEditor(0, float.MaxValue, null)]
		public float Height { get; set; }
		#endregion

		#region Constructor
		public BoxShape() : base()
		{

		}
		/// <summary>
		/// Every argument defaults to 0, so the box is sharp and has no size until Width and Height
		/// are set.
		/// </summary>
		public BoxShape(float roundness = 0, float width = 0, float height = 0) : base()
		{
			Roundness = roundness;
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
			// After the translate, the rect sits at the origin, so clearing its location stops it
			// from being offset twice; Restore then undoes the translate.
			rect.Location = default;

			// Test if the Roundness is smaller than one (aka: zero), if it is just draw the rectangle instead of the round rectangle for increased performance
			if(Roundness < 1)
				renderInfo.Canvas.DrawRect(rect, paintObj);
			else
				renderInfo.Canvas.DrawRoundRect(rect, Roundness, Roundness, paintObj);

			renderInfo.Canvas.Restore();
		}
		#endregion
	}
}
