/*
 * Supplies the library's platform hooks for iOS. Timers are backed by CallbackTimer, event raising
 * is delegated to SafeEventInvoker, and the adapter reports its own assembly.
 */
using Talralor.BleLibrary.Adapter;
using System;
using System.Reflection;
using App.BleOperations;

namespace Talralor.BleLibrary.iOS
{
    public class Adapter : IAdapter
    {
        public ITimer CreateTimer(TimerCallback timerCallback, object state, int dueTime, int period)
        {
            return new CallbackTimer(timerCallback, state, dueTime, period);
        }

        public void TriggerEvent<T>(EventHandler<T> eventHandler, object source, T args)
        {
            SafeEventInvoker.InvokeEvent(eventHandler, source, args);
        }

        public void TriggerEvent(EventHandler eventHandler, object source)
        {
            SafeEventInvoker.RaiseEvent(eventHandler, source);
        }

        public Assembly GetAdapterAssembly()
        {
            // Returns the assembly that contains this adapter code, not the library's calling
            // assembly.
            return Assembly.GetExecutingAssembly();
        }
    }
}
