using System;

namespace MwLoggingService
{
    /// <summary>
    /// A named logger: each call writes one line with its level.
    /// </summary>
    public interface ILogger
    {
        void Trace(string message);
        void Trace(string message, Exception exception);
        void Debug(string message);
        void Debug(string message, Exception exception);
        void Info(string message);
        void Info(string message, Exception exception);
        void Warn(string message);
        void Warn(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
    }
}
