/*
 * Connects the peripheral's GATT client and blocks the caller until the connection callback
 * reports connected, a failure, Bluetooth leaving the On state, cancellation or the timeout. Run
 * subscribes to the device's connection-state event and the central's Bluetooth-state event,
 * turning them into three auto-reset events that a WaitAny loop watches. Each attempt either opens
 * a new GATT through ConnectGatt when Device.Gatt is null or calls Connect on the existing one. A
 * failed attempt is retried after a configurable delay. The finally block always unsubscribes, and
 * when no connection was made it disconnects and, unless GATT reuse is configured, closes and
 * clears the GATT object.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Adapter;
using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Android.Utility;
using Talralor.BleLibrary.Local;

namespace Talralor.BleLibrary.Android.Remote
{
    internal sealed class ConnectTask : DeviceTask
    {
        /// <summary>
        /// Logs go to the peripheral's own logger, so messages from this task appear alongside that
        /// device's other output.
        /// </summary>
        private ILog Log => Device.Log;

        /// <summary>
        /// Only used when a fresh GATT object is created through ConnectGatt; when Device.Gatt
        /// already exists, the callback bound at its creation stays in effect.
        /// </summary>
        public BluetoothGattCallback GattCallback { get; private set; }

        /// <summary>
        /// Passed unchanged as the autoConnect argument of ConnectGatt, so like the callback it
        /// only matters when a new GATT object is created.
        /// </summary>
        public bool AutoConnect { get; private set; }

        /// <summary>
        /// The check runs after each failed attempt with attempts starting at 1, so attempts 1 to 3
        /// are retried and the fourth failure returns: four connect attempts in total.
        /// </summary>
        const int MaxRetries = 3;

        internal ConnectTask(AndroidPeripheral remoteDevice, BluetoothGattCallback callback, bool autoConnect) : base(remoteDevice)
        {
            GattCallback = callback;
            AutoConnect = autoConnect;
            // Whether scanning should pause while connecting is read from configuration once, when
            // the task is built.
            SuspendScan = BleConfiguration.SuspendScanOnConnect;
        }

        public override BleResult Run(IAdapter adapter, out Exception error, int timeout, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Auto-reset events release exactly one wait and then reset, so a signal left over
            // from one attempt can wake only the next WaitAny once.
            var connectedEvent = new AutoResetEvent(false);
            var failedEvent = new AutoResetEvent(false);
            var bluetoothOffEvent = new AutoResetEvent(false);

            void OnProfileStateChanged(object sender, ConnectionStateEvent args)
            {
                // Every notification overwrites Device.Gatt with the instance the callback
                // reports, so the cleanup in finally acts on that instance. A non-success status
                // counts as failure whatever the reported state is.
                Device.Gatt = args.Gatt;
                if (args.Status != GattStatus.Success)
                {
                    failedEvent.Set();
                }
                else if (args.State == ProfileState.Connected)
                {
                    connectedEvent.Set();
                }
                else if (args.State == ProfileState.Disconnected)
                {
                    failedEvent.Set();
                }
            }

            void OnBluetoothStateChanged(object sender, BluetoothStateChangedEventArgs args)
            {
                // Any new state other than On signals, without checking the previous state.
                if (args.NewStatus != BluetoothState.On)
                {
                    bluetoothOffEvent.Set();
                }
            }

            error = null;
            // Drives the cleanup in finally: while false, the GATT is disconnected and possibly
            // closed on the way out.
            bool connected = false;

            try
            {
                // Subscribing before the radio and connection checks is harmless, because finally
                // unsubscribes on every return path, the early ones included.
                Device.ConnectionStateChanged += OnProfileStateChanged;
                Device.Central.BluetoothStateChanged += OnBluetoothStateChanged;

                if (Device.Central.BluetoothState != BluetoothState.On)
                {
                    return BleResult.RadioNotReady;
                }

                if (Device.IsConnected)
                {
                    // Marked connected so that finally does not tear down a connection that
                    // already existed before this task.
                    connected = true;

                    return BleResult.AlreadyConnected;
                }

                for (int attempts = 1; ; attempts++)
                {
                    Log.Info($"Connect #{attempts}");

                    // A null GATT means no usable instance exists, either never created or closed
                    // by an earlier cleanup, so a new one is opened; otherwise the existing one is
                    // asked to reconnect.
                    if (Device.Gatt == null)
                    {
                        var context = global::Android.App.Application.Context;
                        if (context == null)
                        {
                            Log.Error("Application Context is null!");
                            return BleResult.ConnectionFailed;
                        }

                        // The device is looked up by its address string in upper case through the
                        // native adapter of the Android central.
                        var remoteDevice = ((AndroidCentral) Device.Central).NativeAdapter.GetRemoteDevice(Device.Address.ToString().ToUpper());
                        if (remoteDevice == null)
                        {
                            Log.Error("Device not found!");

                            return BleResult.ConnectionFailed;
                        }

                        // An Unknown device type is treated as the device being absent from the
                        // cache, and this check applies only when configuration enables it.
                        if (BleConfiguration.FailConnectOnUnknownType && remoteDevice.Type == BluetoothDeviceType.Unknown)
                        {
                            Log.Error("Unable to connect because the device is not found in the cache!");
                            return BleResult.UnknownDevice;
                        }

                        // The returned GATT object is stored at once; the outcome arrives later
                        // through OnProfileStateChanged.
                        Device.Gatt = remoteDevice.ConnectGatt(context, AutoConnect, GattCallback);
                    }
                    else if (!Device.Gatt.Connect())
                    {
                        // Signalling failure here makes WaitAny return immediately, so a refused
                        // Connect goes down the same delay-and-retry path as a failure callback.
                        failedEvent.Set();
                    }

                    // WaitAny returns the lowest index when several handles are set, so connected
                    // takes precedence over failed, failed over radio-off, and all three over
                    // cancellation.
                    var handles = new WaitHandle[]
                    {
                        connectedEvent,
                        failedEvent,
                        bluetoothOffEvent,
                        cancellationToken.WaitHandle
                    };

                    // The timeout applies to each attempt separately, so the total run can reach
                    // about four timeouts plus the retry delays.
                    int waitHandle = WaitHandle.WaitAny(handles, timeout);

                    // Cancellation throws OperationCanceledException even if another handle was
                    // signalled at the same moment.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (waitHandle == WaitHandle.WaitTimeout)
                    {
                        return BleResult.Timeout;
                    }

                    if (handles[waitHandle] == connectedEvent)
                    {
                        connected = true;

                        return BleResult.Succeeded;
                    }

                    if (handles[waitHandle] == bluetoothOffEvent)
                    {
                        return BleResult.RadioNotReady;
                    }

                    // Wait a bit before reconnecting
                    cancellationToken.WaitHandle.WaitOne(BleConfiguration.ReconnectDelay);

                    // WaitOne on the token's handle returns early when cancellation is requested,
                    // so this second check stops the loop before another attempt.
                    cancellationToken.ThrowIfCancellationRequested();

                    // The delay always runs first, so the final failed attempt still waits the
                    // reconnect delay before ConnectionFailed is returned.
                    if (attempts > MaxRetries)
                    {
                        return BleResult.ConnectionFailed;
                    }
                }
            }
            finally
            {
                Device.ConnectionStateChanged -= OnProfileStateChanged;
                Device.Central.BluetoothStateChanged -= OnBluetoothStateChanged;

                // Reached on timeout, failure, radio-off, cancellation and the early error
                // returns, so a half-opened GATT is never left connecting.
                if (!connected && Device.Gatt != null)
                {
                    Device.Gatt.Disconnect();

                    if (!BleConfiguration.ReuseGattInstance)
                    {
                        // With reuse disabled the GATT is closed and dropped, so the next
                        // ConnectTask creates a new one through ConnectGatt.
                        try
                        {
                            Device.Gatt.Close();
                        }
                        catch (Exception e)
                        {
                            Log.Warn("Failed to close BluetoothGatt", e);
                        }
                        finally
                        {
                            // Cleared even if Close throws, so a broken instance is never handed
                            // to a later task.
                            Device.Gatt = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert the task to a string.
        /// </summary>
        /// <returns>A string describing the task.</returns>
        public override string ToString()
        {
            return $"Connect (Address:{Device.Address})";
        }
    }
}
