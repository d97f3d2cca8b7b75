namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// Log written event arguments
    /// </summary>
    public class LogWrittenEventArgs
    {
        #region Properties

        /// <summary>
        /// The log entry
        /// </summary>
        public LogEntry Entry { get; private set; }

        #endregion
        #region Construction and Destruction

        /// <summary>
        /// Entry is set only here, so handlers cannot replace it.
        /// </summary>
        public LogWrittenEventArgs(LogEntry entry)
        {
            Entry = entry;
        }

        #endregion

    }
}
