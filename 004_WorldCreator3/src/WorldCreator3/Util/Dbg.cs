namespace WorldCreator3.Util;

/// <summary>
/// Debug trace to the console, for the switches that turn on debug output.
/// </summary>
public static class Dbg
{
    public static void Log(string message) => Console.WriteLine(message);
}
