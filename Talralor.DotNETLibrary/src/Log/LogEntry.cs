using System;
using System.Text;

namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// Represents a log entry
    /// </summary>
    /// <remarks>
    /// Each time something is logged, one or more instances of this entry are created.
    /// </remarks>
    public class LogEntry
    {
        #region Properties

        /// <summary>
        /// The UTC time when the log entry was created
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// The log severity/level
        /// </summary>
        public LogLevel Level { get; private set; }

        /// <summary>
        /// The message
        /// </summary>
        public object Message { get; private set; }

        /// <summary>
        /// The exception (optional, can be 'null')
        /// </summary>
        public Exception Exception { get; private set; }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Time is taken in UTC when the entry is constructed.
        /// </summary>
        public LogEntry(LogLevel level, object message)
        {
            Time = DateTime.UtcNow;
            Level = level;
            Message = message;
        }

        public LogEntry(LogLevel level, object message, Exception exception)
        {
            Time = DateTime.UtcNow;
            Level = level;
            Message = message;
            Exception = exception;
        }

        /// <summary>
        /// Formatting happens at once, so a bad format string throws FormatException from the
        /// constructor. Exception stays null here.
        /// </summary>
        public LogEntry(LogLevel level, String format, object arg0)
        {
            Time = DateTime.UtcNow;
            Level = level;
            Message = string.Format(format, arg0);
        }

        public LogEntry(LogLevel level, String format, params object[] args)
        {
            Time = DateTime.UtcNow;
            Level = level;
            Message = String.Format(format, args);
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Level is right-aligned to five characters, so shorter names are left-padded. Time is
            // UTC but carries no zone marker.
            sb.AppendFormat("{0} {1,5} - ", Time.ToString("dd/MM/yyyy HH:mm:ss.fff"), Level);
            if (Message != null)
            {
                sb.Append(Message);
            }
            else
            {
                sb.Append("(null)");
            }
            if (Exception != null)
            {
                // The full exception text, including the stack trace, is appended.
                sb.AppendFormat(", {0}", Exception.ToString());
            }
            return sb.ToString();
        }
        #endregion
    }
}
