/*
 * Remembers one thread as the UI thread and runs actions on it through that thread's dispatcher.
 * Init must be called on the UI thread before any call to InvokedOnMainThread; otherwise that call
 * throws.
 */
#region Using statements

using DirectTestModeApp.Properties;
using System;
using System.Windows.Threading;

#endregion

namespace Applications.Shared.View
{
    public abstract class UiThread
    {
        #region Private members

        private static System.Threading.Thread uiThread;

        #endregion

        public static void Init()
        {
            uiThread = System.Threading.Thread.CurrentThread;
        }

        public static void InvokedOnMainThread( Action action )
        {
            var localUiThread = uiThread;
            if(localUiThread == null)
            {
                throw new Exception( Resources.MESSAGE_UITHREAD_NOT_SET );
            }

            var dispatcher = Dispatcher.FromThread( uiThread );
            if(dispatcher == null)
            {
                throw new Exception( Resources.MESSAGE_UITHREAD_NOT_SET );
            }
            
            // From another thread the action is queued asynchronously and this call returns at
            // once. On the UI thread it runs synchronously before returning.
            if(dispatcher.CheckAccess() == false)
            {
                dispatcher.BeginInvoke( action );
            }
            else
            {
                action();
            }
        }
    }
}
