/*
 * Gives each caller a logger that keeps only a name and sends every call to one shared Write
 * method. Write formats a timestamped line with the level, logger name, message and any exception,
 * and appends it to a single file in the temp folder. The file name holds the process name and id,
 * so each process gets its own file. A static lock makes threads of the process append one line at
 * a time.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace MwLoggingService
{
    /// <summary>
    /// Hands out loggers that append to one log file per process in the temp folder.
    /// </summary>
    public static class LogFactory
    {
        /// <summary>
        /// Shared by every logger instance, so concurrent writes from threads of this process are
        /// appended one whole line after another instead of interleaving.
        /// </summary>
        private static readonly object fileLock = new object();

        /// <summary>
        /// The log file of this process.
        /// </summary>
        public static string LogFilePath { get; } = Path.Combine(Path.GetTempPath(),
            $"MwLog_{Process.GetCurrentProcess().ProcessName}_{Process.GetCurrentProcess().Id}.log");

        /// <summary>
        /// A null type gives the name "&lt;unknown&gt;"; each call makes a new logger holding just
        /// the name, so two loggers for the same type write identically.
        /// </summary>
        public static ILogger GetLogger(Type type)
        {
            return new FileLogger(type?.FullName ?? "<unknown>");
        }

        private static void Write(string level, string name, string message, Exception exception)
        {
            // The timestamp uses local time and the invariant culture fixes its format. With an
            // exception a line reads "... ERROR Ns.Type - failed | System.Exception: boom", and
            // without one placeholders 4 and 5 are empty, so the line ends at the message.
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} - {3}{4}{5}",
                DateTime.Now, level, name, message, exception == null ? string.Empty : " | ", exception?.ToString());
            lock (fileLock)
            {
                // AppendAllText creates the file if missing and opens and closes it for every
                // line; any IO exception is not caught here and reaches the logging caller.
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }

        private class FileLogger : ILogger
        {
            private readonly string name;

            public FileLogger(string name)
            {
                this.name = name;
            }

            public void Trace(string message) => Write("TRACE", name, message, null);
            public void Trace(string message, Exception exception) => Write("TRACE", name, message, exception);
            public void Debug(string message) => Write("DEBUG", name, message, null);
            public void Debug(string message, Exception exception) => Write("DEBUG", name, message, exception);
            public void Info(string message) => Write("INFO", name, message, null);
            public void Info(string message, Exception exception) => Write("INFO", name, message, exception);
            public void Warn(string message) => Write("WARN", name, message, null);
            public void Warn(string message, Exception exception) => Write("WARN", name, message, exception);
            public void Error(string message) => Write("ERROR", name, message, null);
            public void Error(string message, Exception exception) => Write("ERROR", name, message, exception);
        }
    }
}
