/*
 * Closes a peripheral's connection and completes once the link is reported down. Start first
 * checks whether the peripheral is already offline and completes at once if so. Otherwise it
 * captures the connection handle, sends the disconnect command and waits briefly for a matching
 * response. Success is not reported by the response itself but by the Disconnected event for that
 * handle, which stays attached until Cleanup.
 */
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;
using Talralor.BleLibrary.BlueGiga.Local;
using System.Threading;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
    internal sealed class DisconnectTask : GattTaskBase
    {
        /// <summary>
        /// Captured from the peripheral in Start; responses and events carrying any other
        /// connection handle are ignored.
        /// </summary>
        private byte connectionHandle;

        internal DisconnectTask(Central bleCentral, Peripheral bleDevice) : base(bleCentral, bleDevice)
        {
        }

        protected override void Start(CancellationToken token = default(CancellationToken))
        {
            BleResult result = BleResult.ServerError;
            var waitHandle = new AutoResetEvent(false);

            // An offline peripheral completes as Success without any command being sent.
            if (Peripheral.State == Talralor.BleLibrary.Remote.State.Offline)
            {
                Completed(BleResult.Success, null);
                return;
            }

            connectionHandle = Peripheral.ConnectionHandle;

            var disconnectResponse = new DisconnectResponseHandler(
                (s, e) =>
                {
                    if (e.Connection != connectionHandle)
                    {
                        return;
                    }

                    result = Central.ToBleResult(e.Result);
                    waitHandle.Set();
                });

            try
            {
                CentralManager.BGAPIHostInternal.DisconnectResponse += disconnectResponse;
                CentralManager.BGAPIHostInternal.Disconnected += Bglib_BLEEventConnectionDisconnectedEvent;

                var BGLibPacket = CentralManager.BGAPIHostInternal.BuildDisconnectCommand(connectionHandle);

                CentralManager.EnqueuePacket(BGLibPacket, true);

                // Waits at most 500 ms for a response whose connection handle matches.
                if (!waitHandle.WaitOne(500))
                {
                    Log.Debug("Disconnect response timeout");
                    Completed(BleResult.TimeoutError, null);
                }

                // A failed result ends the task with that result; a successful response leaves
                // completion to the Disconnected handler.
                if (result != BleResult.Success)
                {
                    Completed(result, null);
                }
            }
            finally
            {
                CentralManager.BGAPIHostInternal.DisconnectResponse -= disconnectResponse;
            }
        }

        private void Bglib_BLEEventConnectionDisconnectedEvent(object sender, ConnectionUpdateEvent e)
        {
            if (e.Connection != connectionHandle)
            {
                return;
            }

            // Success is queued on the BGAPI dispatcher rather than run inside the event callback.
            CentralManager.BGAPIDispatcher.QueueUserWorkItem(state => Completed(BleResult.Success, null), null);
        }

        protected override void Cleanup()
        {
            // The response handler was already removed in Start's finally block.
            CentralManager.BGAPIHostInternal.Disconnected -= Bglib_BLEEventConnectionDisconnectedEvent;

            base.Cleanup();
        }

        public override string ToString()
        {
            return $"Disconnect (Address:{Peripheral.Address.ToExtendedString()})";
        }
    }
}
