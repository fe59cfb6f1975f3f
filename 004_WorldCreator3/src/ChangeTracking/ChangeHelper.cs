namespace ChangeTracking
{
	static class ChangeHelper
	{
		/// <summary>
		/// Stores value in field and reports whether it differed (by Equals; reference identity for
		/// most classes).
		/// </summary>
		public static bool SetIfChanged<T>(ref T field, T value)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			return true;
		}
	}
}
