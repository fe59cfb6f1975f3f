/*
 * Null-tolerant checks: two nulls count as equal, otherwise left.Equals decides; a null bool?
 * counts as false.
 */
using System;

namespace WorldCreator3.Util.Extensions
{
	public static class ObjectExtensions
	{
		public static bool BothNullOrEqual(this object left, object right)
		{
			if (left == null)
				return right == null;
			else
				return left.Equals(right);
		}

		public static bool NotNullAndTrue(this bool? val)
		{
			return val.HasValue && val.Value;
		}
	}
}
