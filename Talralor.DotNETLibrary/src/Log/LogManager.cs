using Talralor.DotNETLibrary.Log.Dummy;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// Tracks every logger created through GetLogger until it is disposed, and merges their entries
    /// into the single LogWritten event.
    /// </summary>
    public static class LogManager
    {
        #region Fields

        private static LogLevel defaultLevel = LogLevel.Error;

        private static readonly List<ILog> _loggers = new List<ILog>();

        private static ILogProvider _logProvider = new Dummy.LogProvider();

        /// <summary>
        /// Object is used as ocmponent wide lock
        /// </summary>
        private static object _lock = new object();

        #endregion
        #region Properties

        public static LogLevel DefaultLevel
        {
            get
            {
                return defaultLevel;
            }
            set
            {
                defaultLevel = value;
            }
        }

        public static ILogProvider LogProvider
        {
            get
            {
                return _logProvider;
            }
            set
            {
                _logProvider = value;
            }
        }

        #endregion
        #region Events
        private static EventHandler<LogWrittenEventArgs> _logWritten;

        /// <summary>
        /// Internal event which holds the handlers registered with <see cref="LogWritten"/>.
        /// </summary>
        private static event EventHandler<LogWrittenEventArgs> LogWrittenCyclicDependencyWorkaround
        {
            // Lock-free add: Combine builds a new delegate, and CompareExchange retries until no
            // other thread has replaced _logWritten between the read and the swap.
            add
            {
                var tmp = _logWritten;
                EventHandler<LogWrittenEventArgs> tmp2;
                do
                {
                    tmp2 = tmp;
                    var newValue = (EventHandler<LogWrittenEventArgs>)System.Delegate.Combine(tmp2, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref _logWritten, newValue, tmp2);
                } while (tmp != tmp2);
            }
            // Same loop as add. Removing a handler that is not present leaves the delegate
            // unchanged.
            remove
            {
                var tmp = _logWritten;
                EventHandler<LogWrittenEventArgs> tmp2;
                do
                {
                    tmp2 = tmp;
                    var newValue = (EventHandler<LogWrittenEventArgs>)System.Delegate.Remove(tmp2, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref _logWritten, newValue, tmp2);
                } while (tmp != tmp2);
            }
        }

        /// <summary>
        /// Event for all log sources
        /// </summary>
        /// <remarks>
        /// The event is synchronized with the level property of the log source
        /// and the raw event of the LogManager.
        /// </remarks>
        public static event EventHandler<LogWrittenEventArgs> LogWritten
        {
            // Logger_LogWritten is attached to each logger only when the first subscriber arrives,
            // so no logger gets it twice. The null check must come before the handler is added.
            add
            {
                lock (_lock)
                {
                    if (_logWritten == null)
                    {
                        foreach (var logger in _loggers)
                        {
                            logger.LogWritten += Logger_LogWritten;
                        }
                    }
                    LogWrittenCyclicDependencyWorkaround += value;
                }
            }

            // The check comes after removal, so loggers are detached only once the last subscriber
            // has gone.
            remove
            {
                lock (_lock)
                {
                    LogWrittenCyclicDependencyWorkaround -= value;
                    if (_logWritten == null)
                    {
                        foreach (var logger in _loggers)
                        {
                            logger.LogWritten -= Logger_LogWritten;
                        }
                    }
                }
            }
        }

        #endregion
        #region General

        /// <summary>
        /// Every call creates and tracks a new logger, even for a name that is already used, so
        /// Find can return several. A null provider throws.
        /// </summary>
        public static ILog GetLogger(String name)
        {
            lock (_lock)
            {
                if (LogProvider == null)
                {
                    throw new Exception("Log provider not defined");
                }
                var logger = LogProvider.CreateLogger(name);
                AddLogger(logger);

                return logger;
            }
        }

        /// <summary>
        /// Gets a logger source by type
        /// </summary>
        /// <param name="type">the type; for instance 'typeof(SomeClass)'</param>
        /// <returns>instance of logger source</returns>
        public static ILog GetLogger(Type type)
        {
            lock (_lock)
            {
                if (LogProvider == null)
                {
                    throw new Exception("Log provider not defined");
                }
                var logger = LogProvider.CreateLogger(type);
                AddLogger(logger);

                return logger;
            }
        }

        public static ILog GetLogger(Assembly repositoryAssembly, string name)
        {
            lock (_lock)
            {
                if (LogProvider == null)
                {
                    throw new Exception("Log provider not defined");
                }
                var logger = LogProvider.CreateLogger(repositoryAssembly, name);
                AddLogger(logger);

                return logger;
            }
        }

        public static ILog GetLogger(Assembly repositoryAssembly, Type type)
        {
            lock (_lock)
            {
                if (LogProvider == null)
                {
                    throw new Exception("Log provider not defined");
                }
                var logger = LogProvider.CreateLogger(repositoryAssembly, type);
                AddLogger(logger);

                return logger;
            }
        }

        public static ILog GetLogger(String repository, string name)
        {
            lock (_lock)
            {
                if (LogProvider == null)
                {
                    throw new Exception("Log provider not defined");
                }
                var logger = LogProvider.CreateLogger(repository, name);
                AddLogger(logger);

                return logger;
            }
        }

        public static ILog GetLogger(String repository, Type type)
        {
            lock (_lock)
            {
                if (LogProvider == null)
                {
                    throw new Exception("Log provider not defined");
                }
                var logger = LogProvider.CreateLogger(repository, type);
                AddLogger(logger);

                return logger;
            }
        }

        /// <summary>
        /// Search for a logger by name
        /// </summary>
        /// <param name="name">the name of the logger</param>
        /// <returns>enumeration of loggers</returns>
        /// <remarks>
        /// All logging sources which has been created with this LogManager
        /// are searched. The search is not recursive with regard to the dot 
        /// characters in the name.
        /// </remarks>
        public static IEnumerable<ILog> Find(string name)
        {
            var result = new List<ILog>();
            lock (_lock)
            {
                foreach (var logger in _loggers)
                {
                    if (logger.Name.Equals(name))
                    {
                        result.Add(logger);
                    }
                }
            }
            return result;
        }

        #endregion
        #region Internal
        /// <summary>
        /// The logger yielded Event sink for the all Logging Sources. It propergates the Messages 
        /// to the combined Event Singleton (LogManager.LogWritten).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void Logger_LogWritten(object sender, LogWrittenEventArgs args)
        {
            lock (_lock)
            {
                try
                {
                    if (_logWritten != null)
                    {
                        _logWritten(sender, args);
                    }
                }
                catch (Exception)
                {
                    // Never throw an exception in a log writer
                    // event. The listeners are responsible
                    // to handle the log messages.
                }
            }
        }

        /// <summary>
        /// Removes a <see cref="ILog"/> from the internal list, if it gets disposed. 
        /// </summary>
        /// <param name="sender"> unused </param>
        /// <param name="args"> unused </param>
        private static void LogImpl_Disposed(object sender, EventArgs args)
        {
            // Detaches from Disposed before dropping the logger, so the logger keeps no reference
            // back to this handler.
            lock (_lock)
            {
                ILog logImpl = sender as ILog;
                if (logImpl != null)
                {
                    logImpl.Disposed -= LogImpl_Disposed;
                    _loggers.Remove(logImpl);
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="ILog"/> to the internal list.
        /// </summary>
        /// <param name="logImpl"> the Log instance to add </param>
        private static void AddLogger(ILog logImpl)
        {
            if (_logWritten != null)
            {
                logImpl.LogWritten += Logger_LogWritten;
            }
            logImpl.Disposed += LogImpl_Disposed;
            _loggers.Add(logImpl);
        }

        #endregion
    }
}
