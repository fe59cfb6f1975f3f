namespace WorldCreator3;

/// <summary>
/// Facts about this build of the program.
/// </summary>
public static class BuildInfo
{
	public static class BuildData
	{
		/// <summary>
		/// When the program's assembly was built: the time its file was written.
		/// </summary>
		public static readonly DateTime BuildDate = File.GetLastWriteTime(typeof(BuildInfo).Assembly.Location);
	}
}
