/*
 * Wraps a System.Threading.Timer so the library's TimerCallback runs on each tick, and lets the
 * library stop it through ITimer.Dispose.
 */
using System.Threading;
using Talralor.BleLibrary.Adapter;
using TimerCallback = Talralor.BleLibrary.Adapter.TimerCallback;

namespace App.BleOperations
{
    internal class CallbackTimer : ITimer
    {
        private Timer timer;

        public CallbackTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            timer = new Timer(OnTimerElapsed, state, dueTime, period);

            void OnTimerElapsed(object timerState)
            {
                // The callback gets the state captured from the constructor. This is the same
                // object the Timer was given, so timerState is not read.
                callback(state);
            }
        }

        public void Dispose()
        {
            var current = timer;
            if (current != null)
            {
                timer.Dispose();

                timer = null;
            }
        }
    }
}
