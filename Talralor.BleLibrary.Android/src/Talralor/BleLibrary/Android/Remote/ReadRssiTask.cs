/*
 * Reads the signal strength of a connected peripheral and waits for the device's RssiRead event,
 * whose arguments are MtuChangedEvent and whose Mtu field carries the value stored in Rssi. The
 * result comes from the event's status through AndroidPeripheral.ToBleResult; a disconnect, the
 * radio leaving On, the timeout or cancellation end the wait early. Handlers are attached before
 * the read request and removed in finally.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class ReadRssiTask : DeviceTask
    {
        /// <summary>
        /// Stays 0 until a read succeeds, so a 0 after a failed run is not a measurement.
        /// </summary>
        public int Rssi { get; private set; }

        public ReadRssiTask(AndroidPeripheral remoteDevice) : base(remoteDevice)
        {
            Rssi = 0;
        }

        public override BleResult Run(IAdapter adapter, out Exception error, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Captured by OnRssiRead and returned only after rssiEvent is set, so it always holds
            // the converted callback status at that point.
            BleResult result = BleResult.Succeeded;

            var disconnectedEvent = new AutoResetEvent(false);
            var bluetoothOffEvent = new AutoResetEvent(false);
            var rssiEvent = new AutoResetEvent(false);

            void OnProfileStateChanged(object sender, ConnectionStateEvent args)
            {
                // Any state other than Connected ends the wait with Disconnected.
                if (args.State != ProfileState.Connected)
                {
                    disconnectedEvent.Set();
                }
            }

            void OnRssiRead(object sender, MtuChangedEvent args)
            {
                if (args.Status == GattStatus.Success)
                {
                    // The value is taken from the Mtu field of the event arguments, and only when
                    // the status is Success.
                    Rssi = args.Mtu;
                }

                // Converted even on failure, so an error status reaches the caller through result.
                result = AndroidPeripheral.ToBleResult(args.Status);
                rssiEvent.Set();
            }

            void OnBluetoothStateChanged(object sender, BluetoothStateChangedEventArgs args)
            {
                // Signals only on a transition out of On.
                if (args.PrevStatus == BluetoothState.On
                    && args.NewStatus != BluetoothState.On)
                {
                    bluetoothOffEvent.Set();
                }
            }

            error = null;

            try
            {
                if (!Device.IsConnected)
                {
                    return BleResult.NotConnected;
                }

                // Subscribing before ReadRemoteRssi ensures a fast callback cannot be missed.
                Device.RssiRead += OnRssiRead;
                Device.ConnectionStateChanged += OnProfileStateChanged;
                Device.Central.BluetoothStateChanged += OnBluetoothStateChanged;
                // A refused request returns Failed at once; finally still detaches the handlers.
                if (!Device.Gatt.ReadRemoteRssi())
                {
                    return BleResult.Failed;
                }
                // WaitAny returns the lowest signalled index, so a completed read takes precedence
                // over radio-off and disconnect.
                var handles = new WaitHandle[] {rssiEvent, bluetoothOffEvent, disconnectedEvent, cancellationToken.WaitHandle};
                int waitHandle = WaitHandle.WaitAny(handles, timeout);

                // Cancellation throws even if the read event was also set.
                cancellationToken.ThrowIfCancellationRequested();

                if (waitHandle == WaitHandle.WaitTimeout)
                {
                    return BleResult.Timeout;
                }

                if (handles[waitHandle] == rssiEvent)
                {
                    return result;
                }

                if (handles[waitHandle] == bluetoothOffEvent)
                {
                    return BleResult.RadioNotReady;
                }

                if (handles[waitHandle] == disconnectedEvent)
                {
                    return BleResult.Disconnected;
                }

                return BleResult.Failed;
            }
            finally
            {
                Device.RssiRead -= OnRssiRead;
                Device.ConnectionStateChanged -= OnProfileStateChanged;
                Device.Central.BluetoothStateChanged -= OnBluetoothStateChanged;
            }
        }

        /// <summary>
        /// Convert the task to a string.
        /// </summary>
        /// <returns>A string describing the task.</returns>
        public override string ToString()
        {
            return $"Read remote RSSI (Address:{Device.Address})";
        }
    }
}
