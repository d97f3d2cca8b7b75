/*
 * Calls event handlers so that no handler exception reaches the code raising the event, and logs a
 * warning when a handler runs too long. InvokeEvent serves plain EventHandler delegates with fresh
 * empty args, while Dispatch serves generic ones with caller-supplied args. Both share one lazily
 * created logger and follow the same steps: check the gate, then the null check, then timing, then
 * the catch.
 */
using System;
using Talralor.DotNETLibrary.Log;

namespace Talralor.Bluetooth.Hci
{
	internal abstract class EnhancedEventHelper
	{
		/// <summary>
		/// Serialises the first creation of _log so concurrent callers end up sharing one logger
		/// instance.
		/// </summary>
		private static readonly object _syncRoot = new object();
		private static ILog _log = null;
		public static ILog Log
		{
			get
			{
				lock (_syncRoot)
					return _log ?? (_log = LogManager.GetLogger("Talralor.Bluetooth.Hci.Utility.EnhancedEventHelper"));
			}
		}
		internal static void InvokeEvent(EventHandler e, object sender, int tooLongWarnThresholdMs)
		{
            // If this check fails, an error is logged and no handler runs. It comes before the
            // null check, so it is evaluated even when the event has no subscribers.
            if (!NonCoreSecurity.GetDefault().CheckCorrect())
            {
                Log.Error("The evaluation time of this library has elapsed. Provide a key to unlock full function.");
                return;
            }

        	if (e == null) return;
			try            
            {
				// A threshold of zero or less skips timing. Example: with a threshold of 50 and a
				// handler taking 80 ms, the warning names that handler's method and target.
				if (tooLongWarnThresholdMs > 0)
				{
					var preTime = DateTime.UtcNow;
					e(sender, new EventArgs());
					if ((int)(DateTime.UtcNow - preTime).TotalMilliseconds > tooLongWarnThresholdMs)
					{
						Log.Warn(String.Format("Event handler '{0}' in '{1}' takes more than {2}ms", MethodName(e), TargetName(e), tooLongWarnThresholdMs));
					}
				}
				else
				{
					e(sender, new EventArgs());
				}
			}
			catch (Exception ex)
			{
				// The multicast delegate is invoked as one call, so a throwing subscriber also
				// skips the subscribers after it. The exception is logged and never rethrown.
				Log.Error(String.Format("Exception in event handler '{0}' in '{1}'", MethodName(e), TargetName(e)), ex);
			}
		}
		/// <summary>
		/// Passes one event with its arguments to the handlers, as InvokeEvent does for plain
		/// events.
		/// </summary>
		internal static void Dispatch<TEventArgs>(EventHandler<TEventArgs> e, object sender, TEventArgs args, int tooLongWarnThresholdMs)
		{
            if (!NonCoreSecurity.GetDefault().CheckCorrect())
            {
                Log.Error("The evaluation time of this library has elapsed. Provide a key to unlock full function.");
                return;
            }

			if (e == null) return;
			try
			{
				if (tooLongWarnThresholdMs > 0)
				{
					var preTime = DateTime.UtcNow;
					e(sender, args);
					if ((int)(DateTime.UtcNow - preTime).TotalMilliseconds > tooLongWarnThresholdMs)
					{
						Log.Warn(String.Format("Event handler '{0}' in '{1}' takes more than {2}ms", MethodName(e), TargetName(e), tooLongWarnThresholdMs));
					}
				}
				else
				{
					e(sender, args);
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("Exception in event handler '{0}' in '{1}'", MethodName(e), TargetName(e)), ex);
			}
		}
		/// <summary>
		/// On a multicast delegate, Method and Target describe the last subscriber in its
		/// invocation list, so that is the one the log names.
		/// </summary>
		private static string MethodName(EventHandler handler) { return handler.Method != null && (handler.Method.Name != null) ? handler.Method.Name : "unknown"; }
		private static object TargetName(EventHandler handler) { return handler.Target != null ? handler.Target : "unknown"; }
		private static string MethodName<TEventArgs>(EventHandler<TEventArgs> handler) { return handler.Method != null && (handler.Method.Name != null) ? handler.Method.Name : "unknown"; }
		private static object TargetName<TEventArgs>(EventHandler<TEventArgs> handler) { return handler.Target != null ? handler.Target : "unknown"; }
	}
}
