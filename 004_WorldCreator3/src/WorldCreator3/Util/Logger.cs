/*
 * Appends timestamped, type-tagged entries to a log file found through User, opening and closing a
 * writer for each entry. Both Log overloads build a prefix of invariant-culture time and log type,
 * indent continuation lines and pass the text to Write, which discards any exception from writing.
 */
using System;
using System.IO;
using System.Globalization;
using WorldCreator;
using System.ComponentModel;

namespace WorldCreator3.Util
{
    [Localizable(false)]
    public static class Logger
    {
        private static string filename = "log.txt";

        public static string FilePath => User.GetVersionFilePath(filename);

        [Localizable(false)]
        public static void Log(string message, LogType type)
        {
            string empty = $"{DateTime.Now.ToString(CultureInfo.InvariantCulture)}\t{type}\t";
            // Each newline gets spaces as wide as the prefix, so later lines of a multi-line
            // message start under its first character.
            message = message.Replace("\n", "\n" + new string(' ', empty.Length));
            Write(empty + message);
        }

        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="message">Context of error</param>
        /// <param name="e">Exception</param>
        public static void Log(string message, Exception e, LogType type)
        {
            string empty = $"{DateTime.Now.ToString(CultureInfo.InvariantCulture)}\t{type}\t";
            // A null or empty message adds no leading line; otherwise the exception text starts on
            // its own line.
            if (!string.IsNullOrEmpty(message))
                message += "\n";
            else
                message = "";
            // A missing stack trace prints as a dash.
            message = $"{message}Exception Message: {e.Message}\nStack Trace: {e.StackTrace ?? "-"}";
            message = message.Replace("\n", "\n" + new string(' ', empty.Length));
            Write(empty + message);
        }

        /// <summary>
        /// Writes a line of text to the log file
        /// </summary>
        public static void Write(string text)
        {
            if (filename == null) return;

            try
            {
                using (StreamWriter lines = new StreamWriter(User.AppendToVersionFile(filename)))
                {
                    lines.WriteLine(text);
                }
            }
            catch (Exception) { }
        }
    }
}
