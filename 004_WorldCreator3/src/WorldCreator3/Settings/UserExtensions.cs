namespace WorldCreator3.Settings;

public static class UserExtensions
{
    /// <summary>
    /// The same file as User.GetVersionFilePath, for callers that reach it through an instance.
    /// </summary>
    public static string GetVersionFilePath(this User user, string file) => User.GetVersionFilePath(file);
}
