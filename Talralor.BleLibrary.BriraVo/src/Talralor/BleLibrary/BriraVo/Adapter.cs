using System;
using System.Reflection;
using Timer = System.Threading.Timer;
using Talralor.BleLibrary.Adapter;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.BleLibrary.BriraVo
{
    /// <summary>
    /// The BLE library's platform hooks for the BriraVo back end: thread-pool timers and event
    /// raising on the caller's thread, where a throwing handler is logged and not passed on.
    /// </summary>
    public class Adapter : IAdapter
    {
        /// <summary>
        /// Each call creates a new timer; the caller owns it and must dispose it to stop the
        /// callbacks.
        /// </summary>
        public ITimer CreateTimer(Talralor.BleLibrary.Adapter.TimerCallback timerCallback, object state, int dueTime, int period)
        {
            return new AdapterTimer(new Timer(s => timerCallback(s), state, dueTime, period));
        }

        public void TriggerEvent<T>(EventHandler<T> eventHandler, object source, T args)
        {
            EventHelper.TriggerEvent(eventHandler, source, args);
        }

        public void TriggerEvent(EventHandler eventHandler, object source)
        {
            EventHelper.TriggerEvent(eventHandler, source);
        }

        /// <summary>
        /// Returns the assembly holding this adapter, the BriraVo back end.
        /// </summary>
        public Assembly GetAdapterAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        private sealed class AdapterTimer : ITimer
        {
            private readonly Timer timer;

            internal AdapterTimer(Timer timer)
            {
                this.timer = timer;
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
