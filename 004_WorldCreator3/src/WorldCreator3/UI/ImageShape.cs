/*
 * Draws a bitmap loaded from a file path, stretched into the rect that UIShape aligns inside the
 * control. Setting Path loads the bitmap at once. The bitmap's pixel size plus padding becomes the
 * shape's size, and Render draws nothing while no bitmap is loaded.
 */
using System.Numerics;
using WorldCreator3.UI.Skin.Shading;
using SkiaSharp;
using System.IO;
using Annotations;

namespace WorldCreator3.UI
{
	[Label("image")]
	internal class ImageShape : UIShape
	{
		#region Variables
		private string path;
		private SKBitmap image;
		#endregion

		#region Parameters
		[UIEditorAttributeFile("Image", "*.png;*.jpg;*.bmp", null)]
		public string Path
		{
			get => path;
			// Any bitmap loaded before is disposed first, so a path that doesn't exist leaves the
			// shape empty instead of still showing the old image.
			set
			{
				path = value;
				image?.Dispose();
				image = null;
				if (!File.Exists(path))
					return;

				using SKFileStream stream = new SKFileStream(path);
				image = SKBitmap.Decode(stream);
			}
		}
		#endregion

		#region Constructor
		public ImageShape() : base() { }
		#endregion

		#region Shape draw functions
		protected override Vector2 GetShapeSize(Control c, UIPaint paintInfo)
		{
			return (image == null ? Vector2.Zero : new Vector2(image.Width, image.Height)) + new Vector2(Padding.Width, Padding.Height);
		}

		public override void Render(UIRenderInfo renderInfo, UIPaint paint, Control control)
		{
			if (image == null)
				return;

			SKPaint paintObj = paint.Paint;
			SKRect rect = AlignToControl(control, paint);

			renderInfo.Canvas.Save();
			renderInfo.Canvas.Translate(rect.Left, rect.Top);
			rect.Location = default;

			renderInfo.Canvas.DrawBitmap(image, rect, paintObj);

			renderInfo.Canvas.Restore();
		}
		#endregion
	}
}
