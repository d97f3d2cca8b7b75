/*
 * Turns each logging call into a LogEntry wrapped in LogWrittenEventArgs and raises LogWritten
 * when the call passes the Level check; format strings and arguments are passed on without any
 * formatting here. The name is fixed at construction. The level is read from
 * LogManager.DefaultLevel only then, and afterwards only the Level setter changes it.
 * Subscriptions to both events are updated with a lock-free compare-and-swap loop. Dispose raises
 * Disposed at most once, guarded by a lock around a flag.
 */
namespace Talralor.DotNETLibrary.Log.Dummy
{
    using System;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Logger that keeps no output of its own: each write at or above the threshold only raises
    /// LogWritten, and disposing only raises Disposed. Name is the given name or type name, and
    /// Level starts at LogManager.DefaultLevel.
    /// </summary>
    internal sealed class DummyLog : ILog, IDisposable
    {
        /// <summary>
        /// Set once under lock(this) in Dispose. No other member reads it, so logging calls keep
        /// raising LogWritten after disposal.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Backing delegate for LogWritten. It is null when nobody subscribes, and the accessors
        /// replace it as a whole instead of changing it in place.
        /// </summary>
        private EventHandler<LogWrittenEventArgs> logWritten;
        /// <summary>
        /// Backing delegate for Disposed, updated the same way.
        /// </summary>
        private EventHandler disposedHandler;
        private readonly string name;
        /// <summary>
        /// Copied from LogManager.DefaultLevel in every constructor, so later assignments to that
        /// default do not reach this instance.
        /// </summary>
        private LogLevel level;

        /// <summary>
        /// Constructor based on the log name.
        /// </summary>
        /// <param name="name">The name of the logger to create.</param>
        public DummyLog(string name)
        {
            this.name = name;
            this.level = LogManager.DefaultLevel;
        }

        /// <summary>
        /// Constructor based on the type to use for the name.
        /// </summary>
        /// <param name="type">The type whose name to use for the logger.</param>
        public DummyLog(Type type)
        {
            // Type.ToString gives the namespace-qualified type name; a null type throws here.
            this.name = type.ToString();
            this.level = LogManager.DefaultLevel;
        }

        /// <summary>
        /// Constructor based on the repository assembly and the log name.
        /// </summary>
        /// <param name="repositoryAssembly">The assembly of the logger.</param>
        /// <param name="name">The name of the logger to create.</param>
        public DummyLog(Assembly repositoryAssembly, string name)
        {
            this.name = name;
            this.level = LogManager.DefaultLevel;
        }

        /// <summary>
        /// Constructor based on the repository assembly and the type to use for the name.
        /// </summary>
        /// <param name="repositoryAssembly">The assembly of the logger.</param>
        /// <param name="type">The type whose name to use for the logger.</param>
        public DummyLog(Assembly repositoryAssembly, Type type)
        {
            this.name = type.ToString();
            this.level = LogManager.DefaultLevel;
        }

        /// <summary>
        /// Constructor based on the repository name and the log name.
        /// </summary>
        /// <param name="repository">The name of the repository.</param>
        /// <param name="name">The name of the logger to create.</param>
        public DummyLog(string repository, string name)
        {
            this.name = name;
            this.level = LogManager.DefaultLevel;
        }

        /// <summary>
        /// Constructor based on the repository name and the type to use for the name.
        /// </summary>
        /// <param name="repository">The name of the repository.</param>
        /// <param name="type">The type whose name to use for the logger.</param>
        public DummyLog(string repository, Type type)
        {
            this.name = type.ToString();
            this.level = LogManager.DefaultLevel;
        }

        public event EventHandler<LogWrittenEventArgs> LogWritten
        {
            // Reads the current delegate, builds the combined one and swaps it in only if the
            // field still holds what was read. If another thread changed the field meanwhile,
            // CompareExchange returns the newer value and the loop retries with it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler<LogWrittenEventArgs> expected;
                EventHandler<LogWrittenEventArgs> current = this.logWritten;
                do
                {
                    expected = current;
                    EventHandler<LogWrittenEventArgs> combined = expected + value;
                    current = Interlocked.CompareExchange<EventHandler<LogWrittenEventArgs>>(ref this.logWritten, combined, expected);
                }
                while (current != expected);
            }

            // Same retry loop, using delegate removal. Removing a handler that is not subscribed
            // leaves the delegate unchanged, and removing the last one sets the field to null.
            remove
            {
                EventHandler<LogWrittenEventArgs> expected;
                EventHandler<LogWrittenEventArgs> current = this.logWritten;
                do
                {
                    expected = current;
                    EventHandler<LogWrittenEventArgs> combined = expected - value;
                    current = Interlocked.CompareExchange<EventHandler<LogWrittenEventArgs>>(ref this.logWritten, combined, expected);
                }
                while (current != expected);
            }
        }

        public event EventHandler Disposed
        {
            // Same compare-and-swap loop as LogWritten, applied to disposedHandler.
            add
            {
                EventHandler expected;
                EventHandler current = this.disposedHandler;
                do
                {
                    expected = current;
                    EventHandler combined = expected + value;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.disposedHandler, combined, expected);
                }
                while (current != expected);
            }

            remove
            {
                EventHandler expected;
                EventHandler current = this.disposedHandler;
                do
                {
                    expected = current;
                    EventHandler combined = expected - value;
                    current = Interlocked.CompareExchange<EventHandler>(ref this.disposedHandler, combined, expected);
                }
                while (current != expected);
            }
        }

        #region ILog Members

        /// <summary>
        /// Returns before allocating anything when Level compares below LogLevel.Debug. Every write
        /// method below applies the same test, each with its own level.
        /// </summary>
        public void Debug(object message)
        {
            if (this.Level < LogLevel.Debug)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, message));
            // ?.Invoke reads the field once, so a handler removed on another thread between the
            // null test and the call cannot cause a NullReferenceException.
            this.logWritten?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Builds the same event as the plain form, with the exception attached to the LogEntry.
        /// </summary>
        public void Debug(object message, Exception exception)
        {
            if (this.Level < LogLevel.Debug)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, message, exception));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void DebugFormat(string format, object arg)
        {
            if (this.Level < LogLevel.Debug)
            {
                return;
            }

            // format and arg go to LogEntry exactly as given; no string formatting happens in this
            // method.
            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, format, arg));
            this.logWritten?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// A single object argument binds to the overload above. A lone null argument binds here
        /// instead, as a null array, and no extra arguments give an empty array.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Debug)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, format, args));
            this.logWritten?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// A write passes when its level compares less than or equal to Level. Setting Level to
        /// LogLevel.Error lets Error and every level ordered below it through.
        /// </summary>
        public void Error(object message)
        {
            if (this.Level < LogLevel.Error)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Error, message));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void Error(object message, Exception exception)
        {
            if (this.Level < LogLevel.Error)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Error, message, exception));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void ErrorFormat(string format, object arg)
        {
            if (this.Level < LogLevel.Error)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Error, format, arg));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Error)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Error, format, args));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void Fatal(object message)
        {
            if (this.Level < LogLevel.Fatal)
            {
                return;
            }

            // Each call allocates its own event arguments, so handlers of one call never share an
            // instance with another call.
            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, message));
            this.logWritten?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Like the other exception overloads, this differs from the plain form only by passing the
        /// exception to LogEntry.
        /// </summary>
        public void Fatal(object message, Exception exception)
        {
            if (this.Level < LogLevel.Fatal)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, message, exception));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void FatalFormat(string format, object arg)
        {
            if (this.Level < LogLevel.Fatal)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, format, arg));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void FatalFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Fatal)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, format, args));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void Info(object message)
        {
            if (this.Level < LogLevel.Info)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Info, message));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void Info(object message, Exception exception)
        {
            if (this.Level < LogLevel.Info)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Info, message, exception));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void InfoFormat(string format, object arg)
        {
            if (this.Level < LogLevel.Info)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Info, format, arg));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Info)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Info, format, args));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void Warn(object message)
        {
            if (this.Level < LogLevel.Warn)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, message));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void Warn(object message, Exception exception)
        {
            if (this.Level < LogLevel.Warn)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, message, exception));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void WarnFormat(string format, object arg)
        {
            if (this.Level < LogLevel.Warn)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, format, arg));
            this.logWritten?.Invoke(this, eventArgs);
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Warn)
            {
                return;
            }

            LogWrittenEventArgs eventArgs = new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, format, args));
            this.logWritten?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Gets the name of the logger.
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// Gets or sets the log-level.
        /// </summary>
        public LogLevel Level
        {
            get => this.level;
            // This is a plain, unsynchronized field write. Every write method reads Level afresh,
            // so a change takes effect at the next check.
            set => this.level = value;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all allocated resources.
        /// </summary>
        public void Dispose()
        {
            // The lock makes testing and setting disposed one step, so when several threads call
            // Dispose, only one sees false and goes on.
            lock (this)
            {
                if (this.disposed)
                {
                    return;
                }
                this.disposed = true;
            }

            // Runs outside the lock. Any later Dispose returns early above, so Disposed fires at
            // most once per instance.
            this.disposedHandler?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
