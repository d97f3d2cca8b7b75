/*
 * Treats the thread that calls Init as the UI thread. Init must run before InvokedOnMainThread,
 * which then runs the action inline on that thread or queues it to that thread's dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Applications.Shared.View
{
    public abstract class UiThread
    {
        public static void Init()
        {
            _thread = Thread.CurrentThread;
        }

        public static void InvokedOnMainThread(Action action)
        {
            if (_thread == null) throw new Exception("thread == null");
            var dispatcher = Dispatcher.FromThread(_thread);
            if(dispatcher == null) throw new Exception("dispatcher == null");
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // BeginInvoke does not wait, so the caller continues before the action has run.
                dispatcher.BeginInvoke(action);
            }
        }

        private static Thread _thread;
    }
}
