namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// Severity of a log entry and threshold of a logger. A higher value is more detailed, so a
    /// logger writes an entry when <c>Level &gt;= entry level</c>. The upper-case and short names
    /// used by some parts are the same levels under another spelling.
    /// </summary>
    public enum LogLevel
    {
        Fatal = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
        Verbose = 5,
        Trace = 6,

        FATAL = Fatal,
        ERROR = Error,
        WARN = Warn,
        INFO = Info,
        DEBUG = Debug,
        VERBOSE = Verbose,
        Dbg = Debug,
        ApplicationInformation = Info,
        BleTraffic = Verbose,
    }
}
