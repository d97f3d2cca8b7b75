/*
 * Runs GATT service discovery on a connected peripheral and waits for the services-discovered
 * callback, wrapping each native service in an AndroidService collected in Services. When
 * configured, the service cache is reset first through Tweak.ResetServiceCache. The result comes
 * from the callback's status through AndroidPeripheral.ToBleResult, while a disconnect, the radio
 * leaving On, the timeout or cancellation end the wait early. All three handlers are removed in
 * finally, on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Bluetooth;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Android.Service;
using Talralor.BleLibrary.Android.Utility;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class DiscoverServicesTask : DeviceTask
    {
        /// <summary>
        /// Logs go to the peripheral's own logger.
        /// </summary>
        private ILog Log => Device.Log;

        /// <summary>
        /// Stays null until a discovery succeeds; a failed callback leaves any earlier list in
        /// place.
        /// </summary>
        public List<AndroidService> Services { get; private set; }

        internal DiscoverServicesTask(AndroidPeripheral remoteDevice) : base(remoteDevice)
        {
            // Whether scanning should pause during discovery is read from configuration at
            // construction.
            SuspendScan = BleConfiguration.SuspendScanOnServiceDiscovery;
        }

        public override BleResult Run(IAdapter adapter, out Exception error, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Captured by the callback closure and overwritten there; Run reads it only after
            // servicesEvent is set, so the initial Succeeded is never returned unless the callback
            // wrote it.
            BleResult result = BleResult.Succeeded;

            var disconnectedEvent = new AutoResetEvent(false);
            var bluetoothOffEvent = new AutoResetEvent(false);
            var servicesEvent = new AutoResetEvent(false);

            void OnProfileStateChanged(object sender, ConnectionStateEvent args)
            {
                // Any state other than Connected counts as a disconnect, so the wait ends with
                // Disconnected.
                if (args.State != ProfileState.Connected)
                {
                    disconnectedEvent.Set();
                }
            }

            void OnServicesDiscovered(object sender, ServicesDiscoveredEvent args)
            {
                if (args.Status == GattStatus.Success)
                {
                    // Copy discovered services
                    Services = new List<AndroidService>();
                    // A new list is built on each successful callback, so services from an earlier
                    // discovery do not accumulate.
                    foreach (var item in args.Gatt.Services)
                        Services.Add(new AndroidService(Device, item));
                }

                // Converted even on failure, so an error status reaches the caller through result
                // rather than as Failed.
                result = AndroidPeripheral.ToBleResult(args.Status);
                servicesEvent.Set();
            }

            void OnBluetoothStateChanged(object sender, BluetoothStateChangedEventArgs args)
            {
                // Signals only on a transition out of On; a change between two non-On states is
                // ignored.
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

                // The cache reset happens before the handlers are attached and before
                // DiscoverServices is called.
                if (BleConfiguration.ClearServiceCacheBeforeDiscovery)
                {
                    Log.Info("Clear service cache");
                    Tweak.ResetServiceCache(Device);
                }

                // Handlers are attached before DiscoverServices so a quick callback cannot be
                // missed.
                Device.ServicesDiscovered += OnServicesDiscovered;
                Device.ConnectionStateChanged += OnProfileStateChanged;
                Device.Central.BluetoothStateChanged += OnBluetoothStateChanged;
                // A refused request returns at once without waiting; finally still detaches the
                // handlers.
                if (!Device.Gatt.DiscoverServices())
                {
                    return BleResult.Failed;
                }
                // WaitAny picks the lowest signalled index, so a completed discovery wins over a
                // radio-off or disconnect signal set at the same time.
                var handles = new WaitHandle[] {servicesEvent, bluetoothOffEvent, disconnectedEvent, cancellationToken.WaitHandle};
                int waitHandle = WaitHandle.WaitAny(handles, timeout);

                // Cancellation throws even if the services event was also set.
                cancellationToken.ThrowIfCancellationRequested();

                if (waitHandle == WaitHandle.WaitTimeout)
                {
                    return BleResult.Timeout;
                }

                if (handles[waitHandle] == servicesEvent)
                {
                    // Can be a failure result, namely the converted status from the callback.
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
                Device.ServicesDiscovered -= OnServicesDiscovered;
                Device.ConnectionStateChanged -= OnProfileStateChanged;
                Device.Central.BluetoothStateChanged -= OnBluetoothStateChanged;
            }
        }

        public override string ToString()
        {
            return $"Discover Services (Address:{Device.Address})";
        }
    }
}
