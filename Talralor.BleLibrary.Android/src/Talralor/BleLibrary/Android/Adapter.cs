using System;
using System.Reflection;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.DotNETLibrary.Utility;
using ITimer = Talralor.BleLibrary.Adapter.ITimer;
using TimerCallback = Talralor.BleLibrary.Adapter.TimerCallback;

namespace Talralor.BleLibrary.Android
{
    /// <summary>
    /// The platform hooks of the Android back end: timers and event raising.
    /// </summary>
    public class Adapter : IAdapter
    {
        /// <summary>
        /// Each call creates a new timer; the caller owns it and must dispose it to stop the
        /// callbacks.
        /// </summary>
        public ITimer CreateTimer(TimerCallback timerCallback, object state, int dueTime, int period)
        {
            return new CallbackTimer(timerCallback, state, dueTime, period);
        }

        public void TriggerEvent<T>(EventHandler<T> eventHandler, object source, T args)
        {
            eventHandler.TriggerEvent(source, args);
        }

        public void TriggerEvent(EventHandler eventHandler, object source)
        {
            eventHandler.TriggerEvent(source);
        }

        /// <summary>
        /// Returns the assembly holding this adapter (Talralor.BleLibrary.Android), by which the
        /// shared library recognises the platform.
        /// </summary>
        public Assembly GetAdapterAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        private sealed class CallbackTimer : ITimer
        {
            private Timer timer;

            public CallbackTimer(TimerCallback callback, object state, int dueTime, int period)
            {
                timer = new Timer(s => callback(s), state, dueTime, period);
            }

            public void Dispose()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
