/*
 * Requests preferred transmit and receive PHYs for a connected peripheral and waits for the
 * PhyUpdated event, a disconnect, the radio leaving On, the timeout or cancellation. The library's
 * Phy values are mapped to Android's BluetoothPhy by Filter, which rejects Coded S2 and maps Coded
 * S8 to LeCoded. The event's status, converted through AndroidPeripheral.ToBleResult, becomes the
 * result; which PHYs were actually chosen is not recorded. Handlers are attached before the
 * request and removed in finally.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class SetPhyTask : DeviceTask
    {
        /// <summary>
        /// Holds separate Tx and Rx choices, each converted on its own by Filter.
        /// </summary>
        private Talralor.BleLibrary.Remote.PhySet phySettings;

        public Talralor.BleLibrary.Remote.PhySet PhySettings
        {
            get => phySettings;
            private set => phySettings = value;
        }

        internal SetPhyTask(AndroidPeripheral remoteDevice, Talralor.BleLibrary.Remote.PhySet phy) : base(remoteDevice)
        {
            PhySettings = phy;
        }

        public override BleResult Run(IAdapter adapter, out Exception error, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Written by OnPhyUpdated and returned only after completedEvent is set.
            BleResult result = BleResult.Succeeded;

            var errorEvent = new AutoResetEvent(false);
            var bluetoothOffEvent = new AutoResetEvent(false);
            var completedEvent = new AutoResetEvent(false);

            void OnProfileStateChanged(object sender, ConnectionStateEvent args)
            {
                // Named errorEvent, but it means the link left the Connected state and maps to
                // Disconnected below.
                if (args.State != ProfileState.Connected)
                {
                    errorEvent.Set();
                }
            }

            void OnPhyUpdated(object sender, PhyUpdateEvent args)
            {
                // The event completes the wait whatever its status, so a rejected PHY change
                // returns the converted error status.
                result = AndroidPeripheral.ToBleResult(args.Status);
                completedEvent.Set();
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
                // Checked before any handler is attached, so this return leaves nothing to undo.
                if (!Device.IsConnected)
                {
                    return BleResult.NotConnected;
                }

                Device.PhyUpdated += OnPhyUpdated;
                Device.ConnectionStateChanged += OnProfileStateChanged;
                Device.Central.BluetoothStateChanged += OnBluetoothStateChanged;
                // Filter runs for Tx and then Rx before the request is sent, so an unsupported PHY
                // throws after the handlers are attached and finally removes them. No return value
                // is checked, so completion is known only through the event.
                Device.Gatt.SetPreferredPhy(Filter(PhySettings.Tx), Filter(PhySettings.Rx), BluetoothPhyOption.NoPreferred);
                // WaitAny returns the lowest signalled index, so a completed update takes
                // precedence over radio-off and disconnect.
                var handles = new WaitHandle[] {completedEvent, bluetoothOffEvent, errorEvent, cancellationToken.WaitHandle};
                int waitHandle = WaitHandle.WaitAny(handles, timeout);

                // Cancellation throws even if the update event was also set.
                cancellationToken.ThrowIfCancellationRequested();

                if (waitHandle == WaitHandle.WaitTimeout)
                {
                    return BleResult.Timeout;
                }

                if (handles[waitHandle] == completedEvent)
                {
                    return result;
                }

                if (handles[waitHandle] == bluetoothOffEvent)
                {
                    return BleResult.RadioNotReady;
                }

                if (handles[waitHandle] == errorEvent)
                {
                    return BleResult.Disconnected;
                }

                return BleResult.Failed;
            }
            finally
            {
                Device.PhyUpdated -= OnPhyUpdated;
                Device.ConnectionStateChanged -= OnProfileStateChanged;
                Device.Central.BluetoothStateChanged -= OnBluetoothStateChanged;
            }
        }
        
        /// <summary>
        /// For example, Phy.Le2M becomes BluetoothPhy.Le2m, and Phy.LeCodedS2 throws
        /// NotSupportedException.
        /// </summary>
        private BluetoothPhy Filter(Talralor.BleLibrary.Remote.Phy phy)
        {
            switch (phy)
            {
                case Talralor.BleLibrary.Remote.Phy.Le1M:
                    return BluetoothPhy.Le1m;
                case Talralor.BleLibrary.Remote.Phy.Le2M:
                    return BluetoothPhy.Le2m;
                case Talralor.BleLibrary.Remote.Phy.LeCodedS2:
                    // Android's BluetoothPhy has a single LeCoded value, and the coding scheme is
                    // a separate option that Run does not set to S2.
                    throw new NotSupportedException("PHY CodedS2 is not supported");
                case Talralor.BleLibrary.Remote.Phy.LeCodedS8:
                    // Run passes BluetoothPhyOption.NoPreferred, so S8 coding itself is not
                    // requested; only the coded PHY is.
                    return BluetoothPhy.LeCoded;
                default:
                    // Any other value throws ArgumentOutOfRangeException out of Run.
                    throw new ArgumentOutOfRangeException(nameof(phy), phy, null);
            }
        }

        /// <summary>
        /// Convert the task to a string.
        /// </summary>
        /// <returns>A string describing the task.</returns>
        public override string ToString()
        {
            return $"Update phy (Address:{Device.Address})";
        }
    }
}
