using System;
using System.Reflection;
using Talralor.BleLibrary.Adapter;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.BlueGiga.Local
{
    /// <summary>
    /// The BLE library's platform adapter for the BlueGiga back end: timers on the thread pool,
    /// events raised through the shared event helper.
    /// </summary>
    public class Adapter : IAdapter
    {
        /// <summary>
        /// Each call creates a new timer; the caller owns it and disposes it to stop the callbacks.
        /// </summary>
        public ITimer CreateTimer(TimerCallback timerCallback, object state, int dueTime, int period)
        {
            return new CallbackTimer(timerCallback, state, dueTime, period);
        }

        public void TriggerEvent<T>(EventHandler<T> eventHandler, object source, T args)
        {
            EventHelper.TriggerEvent(eventHandler, source, args);
        }

        public void TriggerEvent(EventHandler eventHandler, object source)
        {
            EventHelper.TriggerEvent(eventHandler, source);
        }

        public Assembly GetAdapterAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        private sealed class CallbackTimer : ITimer
        {
            private readonly System.Threading.Timer timer;

            internal CallbackTimer(TimerCallback callback, object state, int dueTime, int period)
            {
                timer = new System.Threading.Timer(s => callback(s), state, dueTime, period);
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
