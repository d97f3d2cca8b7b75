using System;

namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// A named logger. Entries at or below <see cref="Level"/> are written and raise
    /// <see cref="LogWritten"/>; disposing raises <see cref="Disposed"/>.
    /// </summary>
    public interface ILog : IDisposable
    {
        string Name { get; }

        LogLevel Level { get; set; }

        event EventHandler<LogWrittenEventArgs> LogWritten;

        event EventHandler Disposed;

        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, object arg);
        void DebugFormat(string format, params object[] args);

        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, object arg);
        void InfoFormat(string format, params object[] args);

        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, object arg);
        void WarnFormat(string format, params object[] args);

        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, object arg);
        void ErrorFormat(string format, params object[] args);

        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormat(string format, object arg);
        void FatalFormat(string format, params object[] args);
    }
}
