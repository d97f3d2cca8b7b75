/*
 * Disconnects the peripheral's GATT client and waits until the connection-state event reports
 * Disconnected, the timeout passes or cancellation is requested. The finally block closes and
 * clears the GATT object when reuse is disabled, whatever the outcome, and then removes the
 * handler.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Android.Utility;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class DisconnectTask : DeviceTask
    {
        internal DisconnectTask(AndroidPeripheral remoteDevice) : base(remoteDevice)
        {
            // Whether scanning should pause while disconnecting is read from configuration once,
            // at construction.
            SuspendScan = BleConfiguration.SuspendScanOnDisconnect;
        }

        /// <summary>
        /// Convert the task to a string.
        /// </summary>
        /// <returns>A string describing the task.</returns>
        public override string ToString()
        {
            return $"Disconnect (Address:{Device.Address})";
        }

        public override BleResult Run(IAdapter adapter, out Exception error, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            var disconnectedEvent = new AutoResetEvent(false);

            // Only a Disconnected state signals; other state changes and the status code are
            // ignored.
            void OnProfileStateChanged(object sender, ConnectionStateEvent args)
            {
                if (args.State == ProfileState.Disconnected)
                {
                    disconnectedEvent.Set();
                }
            }

            error = null;

            try
            {
                // Returns before subscribing, yet finally still runs, so a GATT left on an
                // already-disconnected device is closed there too when reuse is off.
                if (Device.State == Talralor.BleLibrary.Remote.State.Disconnected || Device.Gatt == null)
                {
                    return BleResult.NotConnected;
                }

                // Subscribing before calling Disconnect ensures a fast callback cannot fire before
                // the handler is attached.
                Device.ConnectionStateChanged += OnProfileStateChanged;
                Device.Gatt.Disconnect();

                var handles = new WaitHandle[] { disconnectedEvent, cancellationToken.WaitHandle };
                int waitHandle = WaitHandle.WaitAny(handles, timeout);

                // Cancellation throws before the result is examined, even if the disconnect event
                // was also set.
                cancellationToken.ThrowIfCancellationRequested();

                if (waitHandle == WaitHandle.WaitTimeout)
                {
                    return BleResult.Timeout;
                }

                if (handles[waitHandle] == disconnectedEvent)
                {
                    return BleResult.Succeeded;
                }

                return BleResult.Failed;
            }
            finally
            {
                // Runs after a timeout or cancellation as well, so the GATT object is released
                // even when no disconnect was confirmed.
                if (!BleConfiguration.ReuseGattInstance && Device.Gatt != null)
                {
                    Device.Gatt.Close();
                    Device.Gatt = null;
                }

                Device.ConnectionStateChanged -= OnProfileStateChanged;
            }
        }
    }
}
