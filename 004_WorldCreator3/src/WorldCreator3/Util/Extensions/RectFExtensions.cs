/*
 * Mirrors a rectangle in 0..1 space: a flipped axis maps X to 1 - X - Width; with Transpose the
 * axes swap first, so flipY sets the new X.
 */
using System.Numerics;
using Veldrid.Utilities;
using WorldCreator3.Core.Types;

namespace WorldCreator3.Util.Extensions
{
	public static class RectFExtensions
	{
		public static RectF FlipNormalizedRect(this RectF r, bool flipX, bool flipY, bool Transpose = false)
		{
			if (Transpose)
				return new RectF(flipY ? 1f - r.Y - r.Height : r.Y,
					flipX ? 1f - r.X - r.Width : r.X,
					r.Height, r.Width);
			else
				return new RectF(flipX ? 1f - r.X - r.Width : r.X, flipY ? 1f - r.Y - r.Height : r.Y, r.Width, r.Height);
		}
	}
}
