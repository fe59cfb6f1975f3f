using SkiaSharp;

namespace GradientEditor2;

using WorldCreator = WorldCreator3.WorldCreator;

/// <summary>
/// Reads the colour under the mouse from the surface that the program draws its window into.
/// </summary>
internal static class PixelGrabber
{
	public static SKColor GetCursorPixel()
	{
		var mouse = WorldCreator.UIManager.MousePosition;
		var pixel = new SKRectI((int)mouse.X, (int)mouse.Y, (int)mouse.X + 1, (int)mouse.Y + 1);
		// Outside the surface the snapshot is null and the colour transparent.
		using SKImage image = WorldCreator.SkiaRenderer.Surface?.Snapshot(pixel);
		using SKBitmap bitmap = image == null ? null : SKBitmap.FromImage(image);
		return bitmap?.GetPixel(0, 0) ?? SKColors.Transparent;
	}
}
