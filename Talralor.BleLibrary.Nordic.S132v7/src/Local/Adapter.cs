using System;
using System.Reflection;
using System.Threading;
using Talralor.BleLibrary.Adapter;
using Talralor.DotNETLibrary.Utility;
using ITimer = Talralor.BleLibrary.Adapter.ITimer;
using TimerCallback = Talralor.BleLibrary.Adapter.TimerCallback;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    /// <summary>
    /// The BLE library's adapter for the Nordic S132v7 back end: timers and event raising for the shared
    /// library code (task controllers, characteristics).
    /// </summary>
    internal sealed class Adapter : IAdapter
    {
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

        public Assembly GetAdapterAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// A System.Threading.Timer behind the library's timer interface; disposing it stops the
        /// callbacks.
        /// </summary>
        private sealed class CallbackTimer : ITimer
        {
            private Timer timer;

            public CallbackTimer(TimerCallback callback, object state, int dueTime, int period)
            {
                timer = new Timer(s => callback(s), state, dueTime, period);
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref timer, null)?.Dispose();
            }
        }
    }
}
