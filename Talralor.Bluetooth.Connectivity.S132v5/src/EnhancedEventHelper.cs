/*
 * Invokes a plain EventHandler for a sender and logs any exception the handler throws instead of
 * letting it reach the caller. It can also log a warning when the handler runs longer than a
 * threshold in milliseconds. A static logger, created on first use under a lock, receives these
 * messages. The private helpers supply the handler's method name and target for the messages, or
 * "unknown" when either is absent.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using System;
    using Talralor.DotNETLibrary.Log;

    /// <summary>
    /// Logger for the connectivity library
    /// </summary>
    internal abstract class EnhancedEventHelper
    {
        /// <summary>
        /// Guards the lazy creation of m_log, so concurrent first reads of Log store a single
        /// logger.
        /// </summary>
        private static readonly object _lock = new object();

        private static ILog m_log;
        /// <summary>
        /// Gets a logger.
        /// </summary>
        /// <value>The log.</value>
        public static ILog Log
        {
            get
            {
                lock (_lock)
                {
                    return m_log ?? (m_log = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.S132v5.EnhancedEventHelper"));
                }
            }
        }

        /// <summary>
        /// Executes the event.
        /// </summary>
        /// <param name="ev">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="warningThreshold">The warning threshold in milliseconds.</param>
        internal static void ExecuteEvent(EventHandler ev, object sender, int warningThreshold)
        {
            // This check runs before the null test, so when it fails the error is logged even with
            // no handler attached, and nothing is invoked.
            if (!LicenseValidator.GetInstance().HasValidLicense())
            {
                Log.Error("The evaluation time of this library has elapsed. Provide a key to unlock full function.");
                return;
            }

            if (ev == null)
            {
                return;
            }

            try
            {
                // A threshold of zero or less skips timing. With a threshold of 50, a handler
                // taking 73 ms logs a warning. The elapsed time is cut to whole milliseconds
                // before the comparison, so 50.9 ms does not trigger one.
                if (warningThreshold > 0)
                {
                    var start = DateTime.UtcNow;
                    ev.Invoke(sender, new EventArgs());
                    var duration = DateTime.UtcNow - start;
                    if ((int)duration.TotalMilliseconds > warningThreshold)
                    {
                        Log.Warn(string.Format("Event handler '{0}' in '{1}' takes more than {2}ms", GetMethodName(ev), GetTargetName(ev), warningThreshold));
                    }
                }
                else
                {
                    ev.Invoke(sender, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // An exception in one handler of a multicast delegate stops the handlers after it.
                // It is logged here and not rethrown.
                Log.Error(string.Format("Exception in event handler '{0}' in '{1}'", GetMethodName(ev), GetTargetName(ev)), ex);
            }
        }

        private static string GetMethodName(EventHandler ev)
        {
            if (ev.Method != null && ev.Method.Name != null)
            {
                return ev.Method.Name;
            }
            return "unknown";
        }

        /// <summary>
        /// Returns the target object itself, so the message shows its ToString. Static handlers
        /// have no target and produce "unknown".
        /// </summary>
        private static object GetTargetName(EventHandler ev)
        {
            if (ev.Target != null)
            {
                return ev.Target;
            }
            return "unknown";
        }

        /// <summary>
        /// Same logic as the non-generic helpers, for EventHandler&lt;T&gt;.
        /// </summary>
        private static string GetMethodName<T>(EventHandler<T> ev)
        {
            if (ev.Method != null && ev.Method.Name != null)
            {
                return ev.Method.Name;
            }
            return "unknown";
        }

        private static object GetTargetName<T>(EventHandler<T> ev)
        {
            if (ev.Target != null)
            {
                return ev.Target;
            }
            return "unknown";
        }
    }
}
