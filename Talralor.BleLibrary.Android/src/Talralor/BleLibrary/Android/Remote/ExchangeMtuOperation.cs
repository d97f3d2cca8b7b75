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
    /// Exchange MTU operation
    /// </summary>
    internal sealed class ExchangeMtuOperation : DeviceTask
    {
        /// <summary>
        /// Desired MTU Size
        /// </summary>
        public int Mtu { get; private set; }

        /// <summary>
        /// Obtained MTU Size
        /// </summary>
        public int NegotiatedMtu { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pRemote">Remote device</param>
        /// <param name="pMTU">Desired MTU Size</param>
        internal ExchangeMtuOperation(AndroidPeripheral pRemote, int pMTU) : base(pRemote) { Mtu = pMTU; }

        /// <summary>
        /// Exchange MTU of remote device. This method blocks until remote device exchanged MTU or failed.
        /// </summary>
        /// <param name="pAdapter">Current bluetooth adapter</param>
        /// <param name="pException">Exception, if operation failed</param>
        /// <param name="pTimeout">Action timeout in Milliseconds</param>
        /// <returns>Action result</returns>
        public override BleResult Run(Talralor.BleLibrary.Adapter.IAdapter pAdapter, out Exception pException, int pTimeout, CancellationToken pCancellationToken = default(CancellationToken))
        {
            // AutoResetEvent is used for each signal, so each one wakes exactly one wait. All
            // events start unsignalled, so only callbacks raised during this run can end the wait.
            AutoResetEvent disconnectedEvent = new AutoResetEvent(false);
            AutoResetEvent bluetoothOffEvent = new AutoResetEvent(false);
            AutoResetEvent mtuEvent = new AutoResetEvent(false);

            // Any state other than Connected ends the wait, including intermediate states such as
            // disconnecting.
            EventHandler<ConnectionStateEvent> vLocalProfileConnectionStateChangedEventHandler = (pSender, pArguments) =>
            {
                //Watch for profile inactivity
                if (pArguments.State != ProfileState.Connected)
                {
                    disconnectedEvent.Set();
                }
            };

            BleResult Result = BleResult.Undefined;
            // The negotiated size is stored only on success. On failure NegotiatedMtu keeps its
            // previous value, which is 0 for a new operation.
            EventHandler<ReadRemoteRssiEvent> vLocalMtuExchangedEventHandler = (pSender, pArguments) =>
            {
                if (pArguments.Status == GattStatus.Success)
                    NegotiatedMtu = pArguments.Rssi;

                // Result is written before the event is set, so the waiting thread reads the final
                // value after WaitAny returns.
                Result = AndroidPeripheral.ToBleResult(pArguments.Status);
                mtuEvent.Set();
            };

            // Only a transition away from On counts. Events that start in any other state are
            // ignored.
            EventHandler<Talralor.BleLibrary.Local.BluetoothStateChangedEventArgs> vLocalBluetoothStateChangedEventHandler = (sender, e) =>
            {
                //Watch for bluetooth state changes (e.g. turning off)
                if ((e.PrevStatus == Talralor.BleLibrary.Local.BluetoothState.On) && (e.NewStatus != Talralor.BleLibrary.Local.BluetoothState.On))
                {
                    bluetoothOffEvent.Set();
                }
            };
            pException = null;

            //Register event handler
            try
            {
                // Checked before any handler is attached. The finally block still runs on this
                // early return, and removing a handler that was never added does nothing.
                if (Device.IsConnected == false)
                {
                    return BleResult.NotConnected;
                }

                // Handlers are attached before the request is sent, so a callback that arrives
                // immediately is not missed.
                Device.MtuChanged += vLocalMtuExchangedEventHandler;
                Device.ConnectionStateChanged += vLocalProfileConnectionStateChangedEventHandler;
                Device.Central.BluetoothStateChanged += vLocalBluetoothStateChangedEventHandler;

                //Start exchanging data config
                //Return an error, if we couldn't request the mtu
                if (Device.Gatt.RequestMtu(Mtu) == false)
                {
                    return BleResult.IllegalBluetoothStack;
                }

                // WaitAny reports the lowest signalled index. Because of this order, a completed
                // exchange wins over a Bluetooth-off, disconnect or cancel signalled at the same
                // time.
                WaitHandle[] vWaitHandles = new WaitHandle[]
                {
                    mtuEvent,
                    bluetoothOffEvent,
                    disconnectedEvent,
                    pCancellationToken.WaitHandle
                };
                int vWaitResult = WaitHandle.WaitAny(vWaitHandles, pTimeout);

                // Cancellation throws OperationCanceledException instead of returning a result,
                // even if the exchange completed in the same moment.
                pCancellationToken.ThrowIfCancellationRequested();

                if (vWaitResult == WaitHandle.WaitTimeout)
                {
                    return BleResult.Timeout;
                }
                else if (vWaitHandles[vWaitResult] == mtuEvent)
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
                Device.MtuChanged -= vLocalMtuExchangedEventHandler;
                Device.ConnectionStateChanged -= vLocalProfileConnectionStateChangedEventHandler;
                Device.Central.BluetoothStateChanged -= vLocalBluetoothStateChangedEventHandler;
            }
        }

        /// <summary>
        /// ToString method
        /// </summary>
        public override String ToString()
        {
            return String.Format("Exchange ATT MTU (Address:{0})", Device.Address);
        }
    }
}
