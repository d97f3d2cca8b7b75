using System;
using System.Threading;

namespace Talralor.BleLibrary.Hci
{
    /// <summary>
    /// Guards the blocking calls of the library: they wait for the adapter's task to finish, so they
    /// must not run on a UI thread (a single-threaded apartment thread, as WPF and WinForms use).
    /// </summary>
    internal sealed class StateGuard
    {
        private static readonly StateGuard instance = new StateGuard();

        internal static StateGuard GetInstance()
        {
            return instance;
        }

        internal void EnsureNonUIThread()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                throw new InvalidOperationException("Blocking BLE operations must not be called on the UI thread");
        }
    }
}
