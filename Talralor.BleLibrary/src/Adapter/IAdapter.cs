/*
 * Lets library code create timers, raise events with a chosen sender and get an assembly, all
 * through one object; ITask.Run is given it.
 */
using System;
using System.Reflection;

namespace Talralor.BleLibrary.Adapter
{
    public interface IAdapter
    {
        ITimer CreateTimer(TimerCallback timerCallback, object state, int dueTime, int period);

        void TriggerEvent<T>(EventHandler<T> eventHandler, object source, T args);

        void TriggerEvent(EventHandler eventHandler, object source);

        Assembly GetAdapterAssembly();
    }
}
