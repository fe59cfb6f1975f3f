namespace WorldCreator3;

/// <summary>
/// Every read takes the local time afresh; nothing is cached.
/// </summary>
public static class FastDateTime
{
	public static DateTime Now => DateTime.Now;
}
