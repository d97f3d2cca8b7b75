/*
 * Reads one remote GATT characteristic and blocks until its value arrives, the link or adapter
 * fails, the timeout expires, or cancellation is requested. Run checks the connection and
 * subscribes to CharacteristicRead, connection-state and Bluetooth-state events, each of which
 * sets its own AutoResetEvent. It then issues ReadCharacteristic and waits on those events plus
 * the cancellation handle. On a successful callback, ReadValue is replaced and the mapped GATT
 * status is returned. Every handler is detached in finally.
 */
using System;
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
    /// Read characteristic operation
    /// </summary>
    internal sealed class ReadCharacteristicOperation : CharacteristicOperation
    {
        /// <summary>
        /// Characteristic value
        /// </summary>
        public byte[] ReadValue { get; private set; }

        /// <summary>
        /// Log of the remote device
        /// </summary>
        private ILog Log
        {
            // Read failures are logged through the peripheral's log.
            get { return Device.Log; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pRemote">Remote device</param>
        /// <param name="pCharacteristic">Characteristic</param>
        internal ReadCharacteristicOperation(AndroidPeripheral pRemote, Talralor.BleLibrary.Android.Service.AndroidCharacteristic pCharacteristic) : base(pRemote, pCharacteristic) { ReadValue = new byte[0]; }

        /// <summary>
        /// Read characteristic. This method blocks until remote characteristic returned or failed.
        /// </summary>
        /// <param name="pAdapter">Current bluetooth adapter</param>
        /// <param name="pException">Exception, if operation failed</param>
        /// <param name="pTimeout">Action timeout in Milliseconds</param>
        /// <returns>Action result</returns>
        public override BleResult Run(Talralor.BleLibrary.Adapter.IAdapter pAdapter, out Exception pException, int pTimeout, CancellationToken pCancellationToken = default(CancellationToken))
        {
            // The three events belong to this call only; the callback handlers set them while Run
            // waits.
            AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
            AutoResetEvent bluetoothOffEvent = new AutoResetEvent(false);
            AutoResetEvent completedEvent = new AutoResetEvent(false);

            // Any profile state except Connected signals disconnectedEvent.
            EventHandler<ConnectionStateEvent> vLocalProfileConnectionStateChangedEventHandler = (pSender, pArguments) =>
            {
                //Watch for profile inactivity
                if (pArguments.State != ProfileState.Connected)
                {
                    disconnectedEvent.Set();
                }
            };

            // The read handler captures Result and sets it right before completedEvent, so the
            // value is in place when the wait returns on that event.
            BleResult Result = BleResult.Undefined;
            EventHandler<CharacteristicReadEvent> vLocalReadCharacteristicHandler = (pSender, pArguments) =>
            {
                // Reads of other characteristics on the same device also raise CharacteristicRead;
                // comparing with this operation's platform characteristic keeps them from
                // completing it.
                if (pArguments.Characteristic == Target.PlatformCharacteristic)
                {
                    if (pArguments.Status != GattStatus.Success)
                    {
                        // On failure ReadValue keeps its earlier content, which is the empty array
                        // unless an earlier run of this instance succeeded.
                        Log.ErrorFormat("Read characteristic failed ({0})", pArguments.Status);
                    }
                    else
                    {
                        //Update value
                        ReadValue = pArguments.Value;
                    }

                    //Always delegate BLE error code 
                    Result = AndroidPeripheral.ToBleResult(pArguments.Status);
                    // The event is set on both success and failure, so WaitAny ends as soon as the
                    // matching callback arrives.
                    completedEvent.Set();
                }
            };

            // Only a change from On to any other state counts as Bluetooth turning off.
            EventHandler<Talralor.BleLibrary.Local.BluetoothStateChangedEventArgs> vLocalBluetoothStateChangedEventHandler = (sender, e) =>
            {
                //Watch for bluetooth state changes (e.g. turning off)
                if ((e.PrevStatus == Talralor.BleLibrary.Local.BluetoothState.On) && (e.NewStatus != Talralor.BleLibrary.Local.BluetoothState.On))
                {
                    bluetoothOffEvent.Set();
                }
            };

            // This method never assigns pException a non-null value.
            pException = null;

            //Register event handler
            try
            {
                // A disconnected device returns NotConnected without issuing any GATT request.
                if (Device.IsConnected == false)
                {
                    return BleResult.NotConnected;
                }

                // Subscriptions come before ReadCharacteristic so an immediate callback is caught.
                Device.CharacteristicRead += vLocalReadCharacteristicHandler;
                Device.ConnectionStateChanged += vLocalProfileConnectionStateChangedEventHandler;
                Device.Central.BluetoothStateChanged += vLocalBluetoothStateChangedEventHandler;

                // A false return means the stack did not start the read, so no callback is
                // awaited.
                if (Device.Gatt.ReadCharacteristic(Target.PlatformCharacteristic) == false)
                {
                    return BleResult.IllegalBluetoothStack;
                }

                // Array order sets priority: WaitAny picks the lowest signaled index, so a
                // finished read wins over a simultaneous disconnect.
                WaitHandle[] vWaitHandles = new WaitHandle[]
                {
                        completedEvent,
                        bluetoothOffEvent,
                        disconnectedEvent,
                        pCancellationToken.WaitHandle
                };
                // If nothing is signaled within pTimeout milliseconds, this returns WaitTimeout;
                // Timeout.Infinite waits without limit.
                int vWaitResult = WaitHandle.WaitAny(vWaitHandles, pTimeout);

                // If the token was cancelled, this throws OperationCanceledException even when the
                // read also finished.
                pCancellationToken.ThrowIfCancellationRequested();

                if (vWaitResult == WaitHandle.WaitTimeout)
                {
                    // On timeout, ReadValue is left unchanged.
                    return BleResult.Timeout;
                }
                else if (vWaitHandles[vWaitResult] == completedEvent)
                {
                    // This is the status mapped by ToBleResult; success means ReadValue now holds
                    // the received bytes.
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
                Device.CharacteristicRead -= vLocalReadCharacteristicHandler;
                // Detaching here means a read callback that arrives after a timeout no longer
                // changes ReadValue or Result.
                Device.ConnectionStateChanged -= vLocalProfileConnectionStateChangedEventHandler;
                Device.Central.BluetoothStateChanged -= vLocalBluetoothStateChangedEventHandler;
            }
        }

        /// <summary>
        /// ToString method
        /// </summary>
        public override String ToString()
        {
            // Only the device address is included, not which characteristic was read.
            return String.Format("Read characteristic (Address:{0})", Device.Address);
        }
    }
}
