/*
 * Abstract base for UI color filters that each build a SkiaSharp SKColorFilter.
 */
using SkiaSharp;

namespace WorldCreator3.UI
{
	public abstract class UIColorFilter
	{
		protected UIColorFilter()
		{
		}

		public abstract SKColorFilter CreateSKColorFilterFilter();
	}
}
