using SkiaSharp;
using WorldCreator3.UI.Skin.Shading;

namespace WorldCreator3.UI
{
	partial class UIShaderLinearGradient
	{
		/// <summary>
		/// For the skin files and the shader editor, which fill the properties.
		/// </summary>
		public UIShaderLinearGradient()
		{
		}

		public UIShaderLinearGradient(SKPoint start, SKPoint end, SKShaderTileMode tileMode, UIGradient gradient)
		{
			Start = start;
			End = end;
			TileMode = tileMode;
			Gradient = gradient;
		}
	}
}
