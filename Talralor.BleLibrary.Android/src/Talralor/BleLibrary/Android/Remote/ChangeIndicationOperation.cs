/*
 * Turns indications for one remote GATT characteristic on or off and blocks until the result is
 * known. Run checks the connection and attaches three local handlers to the peripheral and the
 * central. It then enables local delivery, writes the Client Characteristic Configuration
 * descriptor, and waits on four handles: write done, Bluetooth off, profile lost, or cancellation.
 * The first handle to signal, or the timeout, decides the returned BleResult. The handlers are
 * removed in the finally block on every exit.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;

using Talralor.DotNETLibrary.Log;
using Talralor.BleLibrary.Android.Service;
using Talralor.BleLibrary.Android.Local;
using Talralor.BleLibrary.Local;
using Java.Util;
using System.Threading;

namespace Talralor.BleLibrary.Android.Remote
{
    /// <summary>
    /// Change indication operation
    /// </summary>
    internal sealed class ChangeIndicationOperation : CharacteristicOperation
    {
        /// <summary>
        /// true, if we want to enable indications
        /// false, if we want to disable indications.
        /// </summary>
        public bool Enable { get; private set; }

        /// <summary>
        /// Descriptor, where we activated indications
        /// </summary>
        private BluetoothGattDescriptor descriptor;

        /// <summary>
        /// Log of the remote device
        /// </summary>
        private ILog Log
        {
            // Errors from the descriptor callback go to the peripheral's own log.
            get { return Device.Log; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pRemote">Remote device</param>
        /// <param name="pCharacteristic">Characteristic</param>
        /// <param name="pEnableIndication">Enable or Disable Indication</param>
        internal ChangeIndicationOperation(AndroidPeripheral pRemote, Talralor.BleLibrary.Android.Service.AndroidCharacteristic pCharacteristic, bool pEnableIndication) : base(pRemote, pCharacteristic) { Enable = pEnableIndication; }

        /// <summary>
        /// Change indication state. This method blocks until the client characteristic configuration is written or failed.
        /// </summary>
        /// <param name="pAdapter">Current bluetooth adapter</param>
        /// <param name="pException">Exception, if operation failed</param>
        /// <param name="pTimeout">Action timeout in Milliseconds</param>
        /// <returns>Action result</returns>
        public override BleResult Run(Talralor.BleLibrary.Adapter.IAdapter pAdapter, out Exception pException, int pTimeout, CancellationToken pCancellationToken = default(CancellationToken))
        {
            // A fresh, unsignaled set of events is made for each call. The handlers below set
            // these events from the Bluetooth callback thread while Run blocks in WaitAny.
            AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
            AutoResetEvent bluetoothOffEvent = new AutoResetEvent(false);
            AutoResetEvent completedEvent = new AutoResetEvent(false);

            // Any state other than Connected counts as a drop and ends the wait with
            // ProfileDisconnected.
            EventHandler<ConnectionStateEvent> vLocalProfileConnectionStateChangedEventHandler = (pSender, pArguments) =>
            {
                //Watch for profile inactivity
                if (pArguments.State != ProfileState.Connected)
                {
                    disconnectedEvent.Set();
                }
            };

            // The write handler captures this value and Run reads it after the wait. It stays
            // Undefined unless the matching descriptor callback arrives.
            BleResult Result = BleResult.Undefined;
            EventHandler<DescriptorWriteEvent> vLocalDescriptorWriteHandler = (pSender, pArguments) =>
            {
                // Reference comparison with the descriptor field filters out writes to other
                // descriptors on the same device, so those writes neither complete this operation
                // nor change Result.
                if (pArguments.Descriptor == descriptor)
                {
                    if (pArguments.Status != GattStatus.Success)
                    {
                        Log.ErrorFormat("Writing client characteristic control failed ({0})", pArguments.Status);
                    }

                    // The GATT status is mapped even when it is an error, so a rejected write
                    // comes back as its own BleResult instead of success.
                    Result = AndroidPeripheral.ToBleResult(pArguments.Status);
                    completedEvent.Set();
                }
            };

            EventHandler<Talralor.BleLibrary.Local.BluetoothStateChangedEventArgs> vLocalBluetoothStateChangedEventHandler = (sender, e) =>
            {
                //Watch for bluetooth state changes (e.g. turning off)
                if ((e.PrevStatus == Talralor.BleLibrary.Local.BluetoothState.On) && (e.NewStatus != Talralor.BleLibrary.Local.BluetoothState.On))
                {
                    bluetoothOffEvent.Set();
                }
            };

            // pException is not assigned again in this method, so callers always receive null.
            pException = null;

            //Register event handler
            try
            {
                if (Device.IsConnected == false)
                {
                    return BleResult.NotConnected;
                }

                // Handlers are attached before the GATT request is issued, so a callback that
                // fires right after WriteDescriptor is not missed.
                Device.DescriptorWritten += vLocalDescriptorWriteHandler;
                Device.ConnectionStateChanged += vLocalProfileConnectionStateChangedEventHandler;
                Device.Central.BluetoothStateChanged += vLocalBluetoothStateChangedEventHandler;

                // This only controls whether the local stack forwards updates for the
                // characteristic. The remote side is switched by the descriptor write that
                // follows.
                if (Device.Gatt.SetCharacteristicNotification(Target.PlatformCharacteristic, Enable) == true)
                {
                    // A fixed 100 ms pause blocks the calling thread, and that time is not counted
                    // against pTimeout.
                    Thread.Sleep(100);
                    // This is 0x2902 in the Bluetooth base UUID, the standard Client
                    // Characteristic Configuration descriptor.
                    descriptor = Target.PlatformCharacteristic.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                    // Android has a single disable value for both modes, so disabling indications
                    // writes DisableNotificationValue.
                    descriptor.SetValue(Enable ? BluetoothGattDescriptor.EnableIndicationValue.ToArray() : BluetoothGattDescriptor.DisableNotificationValue.ToArray());
                    Target.PlatformCharacteristic.WriteType = GattWriteType.Default;

                    // A false return means no request was queued and no callback will follow, so
                    // Run returns at once without waiting.
                    if (Device.Gatt.WriteDescriptor(descriptor) == false)
                    {
                        return BleResult.IllegalBluetoothStack;
                    }
                }

                // WaitAny returns the lowest signaled index, so a completed write takes precedence
                // over a Bluetooth-off or disconnect signaled at the same time.
                WaitHandle[] vWaitHandles = new WaitHandle[]
                {
                    completedEvent,
                    bluetoothOffEvent,
                    disconnectedEvent,
                    pCancellationToken.WaitHandle
                };
                int vWaitResult = WaitHandle.WaitAny(vWaitHandles, pTimeout);

                // Once the token is cancelled, this throws OperationCanceledException before the
                // result is looked at, even if the write also completed.
                pCancellationToken.ThrowIfCancellationRequested();

                if (vWaitResult == WaitHandle.WaitTimeout)
                {
                    return BleResult.Timeout;
                }
                else if (vWaitHandles[vWaitResult] == completedEvent)
                {
                    return Result;
                }
                else if (vWaitHandles[vWaitResult] == bluetoothOffEvent)
                {
                    //Disconnect in midst
                    return BleResult.Disconnected;
                }
                else if (vWaitHandles[vWaitResult] == disconnectedEvent)
                {
                    //Profile disconnected in the midst of the operation.
                    return BleResult.ProfileDisconnected;
                }
                else // An error happened
                {
                    return BleResult.IllegalBluetoothStack;
                }
            }
            finally
            {
                //Unregister event handlers on exit
                Device.DescriptorWritten -= vLocalDescriptorWriteHandler;
                // After these removals, later events from the device can no longer set this call's
                // events or overwrite Result.
                Device.ConnectionStateChanged -= vLocalProfileConnectionStateChangedEventHandler;
                Device.Central.BluetoothStateChanged -= vLocalBluetoothStateChangedEventHandler;
            }
        }

        /// <summary>
        /// ToString method
        /// </summary>
        public override String ToString()
        {
            // Only the device address is shown; the characteristic and the Enable flag are left
            // out.
            return String.Format("Change Indication (Address:{0})", Device.Address);
        }
    }
}
