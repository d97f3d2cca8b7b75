/*
 * Wraps a log4net logger behind the library's ILog interface. Each call is filtered by a
 * per-instance Level, forwarded to log4net, and then reported through LogWritten as a LogEntry
 * describing the same call. Every constructor resolves the log4net logger once, sets Name, and
 * seeds Level from LogManager.DefaultLevel. Both events store their handlers in delegate fields
 * that lock-free compare-and-swap loops update, so subscribing can race with logging on other
 * threads. Dispose raises Disposed at most once and leaves the log4net logger alone.
 */
using System;

namespace Talralor.DotNETLibrary.Log.log4net
{
    using System.Reflection;
    using System.Threading;
    using global::log4net.Core;
    using JetBrains.Annotations;

    /// <summary>
    /// LogProvider creates these and returns them as ILog. Each instance has its own Level and
    /// handler lists, so two instances for the same name filter and notify independently.
    /// </summary>
    internal sealed class Log4NetLogger : ILog, IDisposable
    {
        /// <summary>
        /// Resolved in the constructor and never replaced; every write that passes the Level check
        /// goes through it.
        /// </summary>
        private readonly global::log4net.ILog _log;
        /// <summary>
        /// Zero until the first Dispose call sets it to one under lock(this); no other member reads
        /// it.
        /// </summary>
        private          Int32 _disposeSignaled;
        /// <summary>
        /// Backing delegate for LogWritten; it is null while nobody subscribes, which the
        /// null-conditional invokes rely on.
        /// </summary>
        private          EventHandler<LogWrittenEventArgs> _logWritten;
        /// <summary>
        /// Backing delegate for Disposed, updated the same way as _logWritten.
        /// </summary>
        private          EventHandler                      _disposed;
        /// <summary>
        /// Gets the name of the Logger
        /// </summary>
        /// <value>The name.</value>
        public String Name { get; private set; }
        /// <summary>
        /// Gets the <see cref="Level">log level</see> for the Logger
        /// </summary>
        /// <value>The log level.</value>
        public LogLevel Level { get; set; }
        public Log4NetLogger(String name)
        {
            // The repository comes from the assembly of the method that called this constructor,
            // so the result depends on which code creates the instance.
            _log  = global::log4net.LogManager.GetLogger(Assembly.GetCallingAssembly(), name);
            Name  = name;
            // Read once here: changing the default later leaves existing instances unchanged, and
            // setting Level afterwards affects only this instance.
            Level = global::Talralor.DotNETLibrary.Log.LogManager.DefaultLevel;
        }

        public Log4NetLogger(Type type)
        {
            _log  = global::log4net.LogManager.GetLogger(type);
            // Type.ToString gives the namespace-qualified name, so typeof(List<int>) becomes
            // "System.Collections.Generic.List`1[System.Int32]".
            Name  = type.ToString();
            Level = global::Talralor.DotNETLibrary.Log.LogManager.DefaultLevel;
        }

        public Log4NetLogger(Assembly repositoryAssembly, String name)
        {
            _log  = global::log4net.LogManager.GetLogger(repositoryAssembly, name);
            Name  = name;
            Level = global::Talralor.DotNETLibrary.Log.LogManager.DefaultLevel;
        }
        public Log4NetLogger(Assembly repositoryAssembly, Type type)
        {
            _log  = global::log4net.LogManager.GetLogger(repositoryAssembly, type);
            Name  = type.ToString();
            Level = global::Talralor.DotNETLibrary.Log.LogManager.DefaultLevel;
        }
        public Log4NetLogger(String repository, String name)
        {
            _log  = global::log4net.LogManager.GetLogger(repository, name);
            Name  = name;
            Level = global::Talralor.DotNETLibrary.Log.LogManager.DefaultLevel;
        }
        public Log4NetLogger(String repository, Type type)
        {
            _log  = global::log4net.LogManager.GetLogger(repository, type);
            Name  = type.ToString();
            Level = global::Talralor.DotNETLibrary.Log.LogManager.DefaultLevel;
        }
        public event EventHandler<LogWrittenEventArgs> LogWritten
        {
            // Delegates are immutable, so the combined list is built aside and published only if
            // _logWritten still holds the snapshot read at the top of the loop. Otherwise
            // CompareExchange returns the newer value and the loop retries. For example, two
            // threads both read null and one installs A; the other's exchange fails, so it retries
            // and publishes A combined with B.
            add
            {
                EventHandler<LogWrittenEventArgs> logWritten;
                EventHandler<LogWrittenEventArgs> comparand;
                do
                {
                    logWritten = _logWritten;
                    var logWritten2 = (EventHandler<LogWrittenEventArgs>)Delegate.Combine(logWritten, value);
                    comparand = Interlocked.CompareExchange(ref _logWritten, logWritten2, logWritten);
                }
                while (comparand != logWritten);
            }
            // Same retry loop using Delegate.Remove. Removing a handler that isn't subscribed
            // leaves the list as it is, and removing the last handler sets the field back to null.
            remove
            {
                EventHandler<LogWrittenEventArgs> logWritten;
                EventHandler<LogWrittenEventArgs> comparand;
                do
                {
                    logWritten = _logWritten;
                    var logWritten2 = (EventHandler<LogWrittenEventArgs>)Delegate.Remove(logWritten, value);
                    comparand = Interlocked.CompareExchange(ref _logWritten, logWritten2, logWritten);
                }
                while (comparand != logWritten);
            }
        }

        public event EventHandler Disposed
        {
            // Same compare-and-swap pattern as LogWritten, applied to _disposed.
            add
            {
                EventHandler disposed;
                EventHandler comparand;
                do
                {
                    disposed = _disposed;
                    var disposed2 = (EventHandler)Delegate.Combine(disposed, value);
                    comparand = Interlocked.CompareExchange(ref _disposed, disposed2, disposed);
                }
                while (comparand != disposed);
            }
            remove
            {
                EventHandler subscribedToClosed;
                EventHandler comparand;
                do
                {
                    subscribedToClosed = _disposed;
                    var disposed2 = (EventHandler)Delegate.Remove(subscribedToClosed, value);
                    comparand = Interlocked.CompareExchange(ref _disposed, disposed2, subscribedToClosed);
                }
                while (comparand != subscribedToClosed);
            }
        }

        /// <summary>
        /// The message reaches log4net and the subscribers only when Level compares greater than or
        /// equal to LogLevel.Debug, so the LogLevel ordering decides what passes. log4net can still
        /// apply its own threshold afterwards.
        /// </summary>
        public void Debug([NotNull] Object message)
        {
            if (Level >= LogLevel.Debug)
            {
                _log.Debug(message);
                // The null-conditional reads the field once, so a handler removed on another
                // thread cannot cause a null call. Handlers run on the logging thread after
                // log4net returns. An exception from log4net or a handler reaches the caller, and
                // a log4net exception means the event is not raised.
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, message)));
            }
        }

        public void Debug(Object message, Exception ex)
        {
            if (Level >= LogLevel.Debug)
            {
                _log.Debug(message, ex);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, message, ex)));
            }
        }

        public void DebugFormat([NotNull] String format,
                                [NotNull] Object message)
        {
            if (Level >= LogLevel.Debug)
            {
                _log.DebugFormat(format, message);
                // Subscribers receive the raw format string and argument, not the text log4net
                // produced from them.
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, format, message)));
            }
        }

        public void DebugFormat([NotNull] String format,
                                [NotNull] params Object[] args)
        {
            if (Level >= LogLevel.Debug)
            {
                _log.DebugFormat(format, args);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, format, args)));
            }
        }

        /// <summary>
        /// Error, Fatal, Info and Warn repeat the Debug pattern, each comparing Level against its
        /// own LogLevel value before writing and raising LogWritten.
        /// </summary>
        public void Error(Object message)
        {
            if (Level >= LogLevel.Error)
            {
                _log.Error(message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, message)));
            }
        }

        public void Error(Object message, Exception ex)
        {
            if (Level >= LogLevel.Error)
            {
                _log.Error(message, ex);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, message, ex)));
            }
        }

        public void ErrorFormat(String format, Object message)
        {
            if (Level >= LogLevel.Error)
            {
                _log.ErrorFormat(format, message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, format, message)));
            }
        }

        public void ErrorFormat([NotNull] String format,
                                [NotNull] params Object[] args)
        {
            if (Level >= LogLevel.Error)
            {
                _log.ErrorFormat(format, args);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, format, args)));
            }
        }

        public void Fatal([NotNull] Object message)
        {
            if (Level >= LogLevel.Fatal)
            {
                _log.Fatal(message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, message)));
            }
        }

        public void Fatal(Object message, Exception ex)
        {
            if (Level >= LogLevel.Fatal)
            {
                _log.Fatal(message, ex);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, message, ex)));
            }
        }

        public void FatalFormat(String format, Object message)
        {
            if (Level >= LogLevel.Fatal)
            {
                _log.FatalFormat(format, message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, format, message)));
            }
        }

        public void FatalFormat([NotNull] String format,
                                [NotNull] params Object[] args)
        {
            if (Level >= LogLevel.Fatal)
            {
                _log.FatalFormat(format, args);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, format, args)));
            }
        }

        public void Info([NotNull] Object message)
        {
            if (Level >= LogLevel.Info)
            {
                _log.Info(message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, message)));
            }
        }

        public void Info(Object message, Exception ex)
        {
            if (Level >= LogLevel.Info)
            {
                _log.Info(message, ex);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, message, ex)));
            }
        }

        public void InfoFormat(String format, Object message)
        {
            if (Level >= LogLevel.Info)
            {
                _log.InfoFormat(format, message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, format, message)));
            }
        }

        public void InfoFormat([NotNull] String format,
                               [NotNull] params Object[] args)
        {
            if (Level >= LogLevel.Info)
            {
                _log.InfoFormat(format, args);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, format, args)));
            }
        }

        public void Warn([NotNull] Object message)
        {
            if (Level >= LogLevel.Warn)
            {
                _log.Warn(message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, message)));
            }
        }

        public void Warn(Object message, Exception ex)
        {
            if (Level >= LogLevel.Warn)
            {
                _log.Warn(message, ex);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, message, ex)));
            }
        }

        public void WarnFormat(String format, Object message)
        {
            if (Level >= LogLevel.Warn)
            {
                _log.WarnFormat(format, message);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, format, message)));
            }
        }

        public void WarnFormat([NotNull] String format,
                               [NotNull] params Object[] args)
        {
            if (Level >= LogLevel.Warn)
            {
                _log.WarnFormat(format, args);
                _logWritten?.Invoke(this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, format, args)));
            }
        }

        public void Dispose()
        {
            // The lock makes the check-and-set atomic, so two concurrent callers can't both see
            // zero. Any other code that locks on this instance contends with it.
            lock (this)
            {
                if (_disposeSignaled != 0)
                {
                    return;
                }
                _disposeSignaled = 1;
            }
            // Raised outside the lock, so handlers never run while it is held; later calls return
            // above without raising the event again. The logging methods never consult the flag,
            // so writes continue after disposal.
            _disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
