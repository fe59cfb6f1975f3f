namespace WorldCreator3.Util
{
    /// <summary>
    /// The severity written into each log line.
    /// </summary>
    public enum LogType
    {
        Info,
        Warning,
        Error,
    }
}
