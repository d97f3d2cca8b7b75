/*
 * Writes log entries to the console as lines of the form "[level] name: text", and raises
 * LogWritten with a LogEntry for each entry it writes. Every public logging method does the same
 * three steps: it compares the logger's Level with the entry's level, writes the text through one
 * of the three OutputEntry overloads, and then raises LogWritten if a handler is attached. The
 * name and starting level are fixed at construction, with the level taken from
 * LogManager.DefaultLevel, and Level can be changed afterwards. Dispose only raises Disposed, at
 * most once, and does not close or flush the console.
 */
using System;
using System.Diagnostics;
using Talralor.DotNETLibrary.Log;

namespace Compression
{
    /// <summary>
    /// Implements the <see cref="ILog"/> interface and is made available through the <see cref="Talralor.DotNETLibrary.Log.iOS.LogProvider" /> implementation.
    /// </summary>
    class ConsoleLogger : ILog
    {
        /// <summary>
        /// Set once through the private Name setter in a constructor and printed in every output
        /// line.
        /// </summary>
        private string name;
        private LogLevel level;
        /// <summary>
        /// Only Dispose reads this flag, so the logging methods keep writing after disposal.
        /// </summary>
        private bool disposed;

        public event EventHandler<LogWrittenEventArgs> LogWritten;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleLogger" /> class.
        /// </summary>
        /// <param name="name">The logger name.</param>
        internal ConsoleLogger(string name)
        {
			// The name is stored as given, and String.Format prints a null name as an empty
			// string.
			Name = name;
            Level = LogManager.DefaultLevel;
        }

        internal ConsoleLogger(Type type)
        {
            // Type.ToString gives the full type name, such as "Compression.ConsoleLogger", and a
            // null type throws NullReferenceException here.
            Name = type.ToString();
            Level = LogManager.DefaultLevel;
        }

        private void OutputEntry(LogLevel level, string pMessage)
        {
			// For example, with an INFO level, name "Zip" and message "done", this prints "[INFO]
			// Zip: done", assuming the level's ToString text is INFO.
			var s = String.Format("[{0}] {1}: {2}", level.ToString(), name, pMessage);
            Console.WriteLine(s);
        }

		private void OutputEntry(LogLevel level, string pMessage, Object arg0)
		{
            // The caller's format is expanded first and then inserted as a whole into the outer
            // template, so braces produced by arg0 are not read as placeholders; a placeholder
            // above {0} throws FormatException before anything is printed.
            var s = String.Format ("[{0}] {1}: {2}", level.ToString (), name, String.Format (pMessage, arg0));
            Console.WriteLine(s);
		}

		private void OutputEntry(LogLevel level, string pMessage, Object[] args)
		{
            // The args array is passed directly as String.Format's argument list, and a null array
            // throws ArgumentNullException.
            var s = String.Format("[{0}] {1}: {2}", level.ToString(), name, String.Format(pMessage, args));
            Console.WriteLine(s);
		}

        #region ILog members

        public string Name
        {
            get { return name; }
			// Name cannot change after construction because the setter is private.
			private set { name = value; }
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public LogLevel Level
        {
            get { return level; }
            // Changing the level affects only later calls, because each logging method reads Level
            // at the time it is called.
            set { level = value; }
        }

        public void Debug(object message)
        {
            // An entry is written only when Level compares greater than or equal to the entry's
            // level, so the ordering of LogLevel values decides which levels pass. A null message
            // throws NullReferenceException at ToString, and in that case no event is raised.
            if (Level >= LogLevel.DEBUG) 
			{
				OutputEntry (LogLevel.DEBUG, message.ToString ());

				// Handlers receive the original message object rather than the printed line, and
				// they run after the console write.
				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.DEBUG, message)));
				}	
            }
        }

        public void Debug(object message, Exception exception)
        {
            if (Level >= LogLevel.DEBUG)
            {
				// String concatenation turns a null message into an empty string. A non-null
				// exception is appended after a CRLF using Exception.ToString, so "read failed"
				// with an IOException becomes "read failed\r\nSystem.IO.IOException: ..." followed
				// by its stack trace.
				OutputEntry (LogLevel.DEBUG, message + ((exception != null) ? "\r\n" + exception : ""));

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.DEBUG, message, exception)));
				}	
            }
        }

        public void DebugFormat(string format, object arg0)
        {
			if (Level >= LogLevel.DEBUG) 
			{
				OutputEntry(LogLevel.DEBUG, format, arg0);

				if (LogWritten != null) 
				{
					// The event carries the raw format and argument rather than the formatted
					// text, so handlers must format it themselves; if formatting threw above, the
					// event is not raised.
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.DEBUG, format, arg0)));
				}
			}
        }

        public void DebugFormat(string format, params object[] args)
        {
			if (Level >= LogLevel.DEBUG) 
			{
				OutputEntry(LogLevel.DEBUG, format, args);

				if (LogWritten != null) 
				{
					// The args array is handed to the LogEntry as the caller passed it.
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.DEBUG, format, args)));
				}
			}
        }

        public void Error(object message)
        {
            // The Error, Fatal, Info and Warn groups repeat the four Debug overloads exactly, with
            // only the level constant changed.
            if (Level >= LogLevel.ERROR)
            {
				OutputEntry (LogLevel.ERROR, message.ToString ());

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.ERROR, message)));
				}	
			}
        }

        public void Error(object message, Exception exception)
        {
            if (Level >= LogLevel.ERROR)
            {
				OutputEntry (LogLevel.ERROR, message + ((exception != null) ? "\r\n" + exception : ""));

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.ERROR, message, exception)));
				}	
            }
        }

        public void ErrorFormat(string format, object arg0)
        {
			if (Level >= LogLevel.ERROR) 
			{
				OutputEntry(LogLevel.ERROR, format, arg0);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.ERROR, format, arg0)));
				}
			}
        }

        public void ErrorFormat(string format, params object[] args)
        {
			if (Level >= LogLevel.ERROR) 
			{
				OutputEntry(LogLevel.ERROR, format, args);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.ERROR, format, args)));
				}
			}
        }

        public void Fatal(object message)
        {
            // FATAL entries go through the same Level comparison, so they can be filtered out like
            // any other level.
            if (Level >= LogLevel.FATAL)
            {
				OutputEntry (LogLevel.FATAL, message.ToString ());

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.FATAL, message)));
				}	
			}
        }

        public void Fatal(object message, Exception exception)
        {
            if (Level >= LogLevel.FATAL)
            {
				OutputEntry (LogLevel.FATAL, message + ((exception != null) ? "\r\n" + exception : ""));

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.FATAL, message, exception)));
				}	
            }
        }

        public void FatalFormat(string format, object arg0)
        {
			if (Level >= LogLevel.FATAL) 
			{
				OutputEntry(LogLevel.FATAL, format, arg0);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.FATAL, format, arg0)));
				}
			}
        }

        public void FatalFormat(string format, params object[] args)
        {
			if (Level >= LogLevel.FATAL) 
			{
				OutputEntry(LogLevel.FATAL, format, args);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.FATAL, format, args)));
				}
			}
        }

        public void Info(object message)
        {
            if (Level >= LogLevel.INFO)
            {
				OutputEntry (LogLevel.INFO, message.ToString ());

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.INFO, message)));
				}	
			}
        }

        public void Info(object message, Exception exception)
        {
            if (Level >= LogLevel.INFO)
            {
				// As with the other exception overloads, the console gets the combined text while
				// the event gets the message and exception as separate objects.
				OutputEntry (LogLevel.INFO, message + ((exception != null) ? "\r\n" + exception : ""));

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.INFO, message, exception)));
				}	
            }
        }

        public void InfoFormat(string format, object arg0)
        {
			if (Level >= LogLevel.INFO) 
			{
				OutputEntry(LogLevel.INFO, format, arg0);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.INFO, format, arg0)));
				}
			}
        }

        public void InfoFormat(string format, params object[] args)
        {
			if (Level >= LogLevel.INFO) 
			{
				OutputEntry(LogLevel.INFO, format, args);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.INFO, format, args)));
				}
			}
        }

        public void Warn(object message)
        {
            if (Level >= LogLevel.WARN)
            {
				OutputEntry (LogLevel.WARN, message.ToString ());

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.WARN, message)));
				}	
			}
        }

        public void Warn(object message, Exception exception)
        {
            if (Level >= LogLevel.WARN)
            {
				OutputEntry (LogLevel.WARN, message + ((exception != null) ? "\r\n" + exception : ""));

				if (LogWritten != null)
				{
					LogWritten(this, new LogWrittenEventArgs(new LogEntry(LogLevel.WARN, message, exception)));
				}	
            }
        }

        public void WarnFormat(string format, object arg0)
        {
			if (Level >= LogLevel.WARN) 
			{
				OutputEntry(LogLevel.WARN, format, arg0);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.WARN, format, arg0)));
				}
			}
        }

        public void WarnFormat(string format, params object[] args)
        {
			if (Level >= LogLevel.WARN) 
			{
				// A FormatException here stops the method before LogWritten is raised.
				OutputEntry(LogLevel.WARN, format, args);

				if (LogWritten != null) 
				{
					LogWritten (this, new LogWrittenEventArgs (new LogEntry (LogLevel.WARN, format, args)));
				}
			}
        }

        /// <summary>
        /// Raised by Dispose with EventArgs.Empty.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Writes nothing; raises Disposed once, so the LogManager stops tracking this logger.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            // The flag is set before the handlers run, so a handler that calls Dispose again
            // returns at once instead of raising Disposed a second time.
            disposed = true;

            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
