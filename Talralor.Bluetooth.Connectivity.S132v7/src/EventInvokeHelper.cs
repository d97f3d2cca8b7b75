/*
 * Runs BLE event handlers so that an exception thrown by a handler is logged instead of reaching
 * the caller. Each InvokeHandler overload first asks the key validator and, when the check fails,
 * logs an error and skips the handler. It then returns on a null handler, invokes the handler, and
 * can warn when the run took longer than a threshold. The private name helpers only fill in those
 * log messages, and all output goes through one lazily created logger.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7
{
   using Talralor.DotNETLibrary.Log;
   using System;
   using Talralor.Bluetooth.Connectivity.Transport;
   using Talralor.Bluetooth.Core;

   #region Library definitions
   /// <summary>
   /// This helper class is used to handle exceptions thrown while executing event handlers that listen to BLE events
   /// </summary>
   internal abstract class EventInvokeHelper
   {
      private static readonly object syncRoot = new object();
      /// <summary>
      /// Created on the first read of Logger and reused by every later call.
      /// </summary>
      private static ILog log = null;

      public static ILog Logger
      {
         get
         {
            // The lock stops two first callers from each creating a logger; the field is returned
            // after the lock is released.
            lock (syncRoot)
            {
               if (log == null)
               {
                  log = LogManager.GetLogger("Talralor.Bluetooth.Connectivity.S132v7.EnhancedEventHelper");
               }
            }
            return log;
         }
      }

      /// <summary>
      /// The handler always gets a new EventArgs instead of caller data. A threshold of zero or
      /// less turns timing off completely.
      /// </summary>
      internal static void InvokeHandler(EventHandler eventHandler, object sender, int warnOnExecutionTimeExceedsMs)
      {
         if (!KeyValidatorProvider.GetValidator().CheckValidity())
         {
            Logger.Error("The evaluation time of this library has elapsed. Provide a key to unlock full function.");
            return;
         }

         if (eventHandler == null)
         {
            return;
         }

         try
         {
            if (warnOnExecutionTimeExceedsMs > 0)
            {
               DateTime start = DateTime.UtcNow;
               eventHandler(sender, new EventArgs());
               // The int cast truncates TotalMilliseconds. With a 100 ms threshold, a run of 100.9
               // ms counts as 100 and logs nothing; only 101 ms or more causes a warning.
               if ((int) (DateTime.UtcNow - start).TotalMilliseconds > warnOnExecutionTimeExceedsMs)
               {
                  Logger.Warn(string.Format("Event handler '{0}' in '{1}' takes more than {2}ms", GetMethodNameOrUnknown(eventHandler), GetTargetNameOrUnknown(eventHandler), warnOnExecutionTimeExceedsMs));
               }
            }
            else
            {
               eventHandler(sender, new EventArgs());
            }
         }
         catch (Exception e)
         {
            // The exception is logged and swallowed, so the caller continues. If the delegate is
            // multicast, the handlers after the one that threw do not run.
            Logger.Error(string.Format("Exception in event handler '{0}' in '{1}'", GetMethodNameOrUnknown(eventHandler), GetTargetNameOrUnknown(eventHandler)), e);
         }
      }

      /// <summary>
      /// The same for a handler with typed arguments, which it receives unchanged.
      /// </summary>
      internal static void InvokeHandler<T>(EventHandler<T> eventHandler, object sender, T eventArgs, int warnOnExecutionTimeExceedsMs)
         where T : EventArgs
      {
         if (!KeyValidatorProvider.GetValidator().CheckValidity())
         {
            Logger.Error("The evaluation time of this library has elapsed. Provide a key to unlock full function.");
            return;
         }

         if (eventHandler == null)
         {
            return;
         }

         try
         {
            // Unlike the non-generic overload, this one records the start time even when the
            // threshold turns the warning off.
            DateTime start = DateTime.UtcNow;
            eventHandler(sender, eventArgs);
            if (warnOnExecutionTimeExceedsMs > 0 && (int) (DateTime.UtcNow - start).TotalMilliseconds > warnOnExecutionTimeExceedsMs)
            {
               Logger.Warn(string.Format("Event handler '{0}' in '{1}' takes more than {2}ms", GetMethodNameOrUnknown(eventHandler), GetTargetNameOrUnknown(eventHandler), warnOnExecutionTimeExceedsMs));
            }
         }
         catch (Exception e)
         {
            Logger.Error(string.Format("Exception in event handler '{0}' in '{1}'", GetMethodNameOrUnknown(eventHandler), GetTargetNameOrUnknown(eventHandler)), e);
         }
      }

      private static string GetMethodNameOrUnknown(EventHandler eventHandler)
      {
         if (eventHandler.Method != null && eventHandler.Method.Name != null)
         {
            return eventHandler.Method.Name;
         }
         return "unknown";
      }

      /// <summary>
      /// Returns the target object itself, which string.Format renders through its ToString. A
      /// handler for a static method has no target, so it shows as unknown.
      /// </summary>
      private static object GetTargetNameOrUnknown(EventHandler eventHandler)
      {
         if (eventHandler.Target == null)
         {
            return "unknown";
         }
         return eventHandler.Target;
      }

      private static string GetMethodNameOrUnknown<T>(EventHandler<T> eventHandler)
         where T : EventArgs
      {
         if (eventHandler.Method != null && eventHandler.Method.Name != null)
         {
            return eventHandler.Method.Name;
         }
         return "unknown";
      }

      private static object GetTargetNameOrUnknown<T>(EventHandler<T> eventHandler)
         where T : EventArgs
      {
         if (eventHandler.Target == null)
         {
            return "unknown";
         }
         return eventHandler.Target;
      }
   }
   #endregion
}
