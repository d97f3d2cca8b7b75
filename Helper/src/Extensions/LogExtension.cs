using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Helper.Extensions
{
    /// <summary>
    /// Debug logging for any object: the line carries the caller's type (or, for a string, the name
    /// itself, as in nameof(X).Log(..)) and the method.
    /// </summary>
    public static class LogExtension
    {
        public static void Log(this object caller, string message, string method = null)
        {
            var source = caller as string ?? caller?.GetType().Name;
            Debug.WriteLine(method == null ? $"[{source}] {message}" : $"[{source}.{method}] {message}");
        }

        public static void LogMethodCall(this object caller, string message = null, [CallerMemberName] string method = null)
        {
            Log(caller, message ?? "called", method);
        }
    }
}
