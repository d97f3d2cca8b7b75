/*
 * Provides extension methods that raise EventHandler delegates, catch any exception a handler
 * throws and log it through a logger shared by the class. A further method times the raise and
 * warns when a limit is exceeded. A null delegate, meaning no subscribers, is a silent no-op.
 */
using Talralor.DotNETLibrary.Log;
using System;

namespace Talralor.DotNETLibrary.Utility
{
    public static class EventHelper
    {
        #region Fields

        /// <summary>
        /// Created when the type is initialized, so it uses the LogManager.LogProvider set at that
        /// moment; GetLogger throws if that provider is null.
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(EventHelper));

        #endregion

        #region Methods

        public static void TriggerEvent<T>(this EventHandler<T> eventHandler, object source, T args)
        {
            if (eventHandler == null)
            {
                return;
            }
            try
            {
                // Invoking a multicast delegate stops at the first handler that throws, so
                // handlers later in the list do not run for this call.
                eventHandler(source, args);
            }
            catch (Exception e)
            {
                // For a multicast delegate, Target and Method describe the last handler in the
                // invocation list, not necessarily the one that threw.
                object target = eventHandler.Target ?? "unknown";
                String method = (eventHandler.Method != null && eventHandler.Method.Name != null) ? eventHandler.Method.Name : "unknown";
                Log.Error(string.Format("Exception in event handler '{0}' in '{1}'", method, target), e);
            }
        }

        public static void TriggerEvent(this EventHandler eventHandler, object source)
        {
            if (eventHandler == null)
            {
                return;
            }
            try
            {
                eventHandler(source, EventArgs.Empty);
            }
            catch (Exception e)
            {
                object target = eventHandler.Target ?? "unknown";
                String method = (eventHandler.Method != null && eventHandler.Method.Name != null) ? eventHandler.Method.Name : "unknown";
                Log.Error(string.Format("Exception in event handler '{0}' in '{1}'", method, target), e);
            }
        }

        /// <summary>
        /// Raises the event like TriggerEvent; a handler list that runs longer than
        /// durationLimitMs (when positive) is logged with a warning.
        /// </summary>
        public static void InvokeEventHandler<T>(EventHandler<T> eventHandler, object source, T args, int durationLimitMs)
        {
            var start = DateTime.UtcNow;
            // TriggerEvent handles handler exceptions itself, so a throwing handler does not skip
            // the timing; the measured time includes any error logging.
            eventHandler.TriggerEvent(source, args);
            int duration = (int)(DateTime.UtcNow - start).TotalMilliseconds;
            // A limit of zero or less disables the check; with a limit of 100, a handler list
            // taking 150 ms logs a warning, while exactly 100 ms does not.
            if (eventHandler != null && durationLimitMs > 0 && duration > durationLimitMs)
            {
                Log.Warn(string.Format("Event handler '{0}' in '{1}' takes more than {2}ms", eventHandler.Method.Name, eventHandler.Target ?? "unknown", durationLimitMs));
            }
        }

        #endregion

    }
}
