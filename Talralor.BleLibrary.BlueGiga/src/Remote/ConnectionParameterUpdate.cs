/*
 * Asks the local BlueGiga host to change a connected peripheral's connection interval, slave
 * latency and supervision timeout, and reports the outcome as a task result. Start sends the
 * update command and waits up to 500 ms for the host's response to it, but success does not finish
 * the task there. The task finishes when a connection status event for the same handle arrives,
 * and succeeds only if the reported values equal the requested set. Cleanup removes the status
 * subscription that Start added.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Connection;
using Talralor.BleLibrary.BlueGiga.Local;
using Talralor.BleLibrary.BlueGiga.Remote;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
    internal sealed class ConnectionParameterUpdate : GattTaskBase
    {
        /// <summary>
        /// Compared through ParameterSet.Equals with the interval, latency and timeout that the
        /// status event reports.
        /// </summary>
        public ParameterSet Parameters { get; private set; }

        /// <summary>
        /// Captured once in Start so that both the response handler and the status handler can drop
        /// events for other connections.
        /// </summary>
        private byte ConnectionHandle { get; set; }

        internal ConnectionParameterUpdate(Central central, Peripheral peripheral, ParameterSet parameters)
            : base(central, peripheral)
        {
            Parameters = parameters;
        }

        protected override void Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            AutoResetEvent responseReceived = new AutoResetEvent(false);
            if (!Peripheral.IsConnected)
            {
                base.Completed(BleResult.ConnectionDisconnected, null);
                return;
            }
            ConnectionHandle = Peripheral.ConnectionHandle;
            // Subscribed before the command is queued, so a status event arriving right after it
            // still reaches OnConnectionStatus. Cleanup removes this subscription, not Start.
            CentralManager.BGAPIHostInternal.ConnectionStatusChanged += OnConnectionStatus;
            ConnectionUpdateResponseHandler onUpdateResponse = (object sender, ChannelMapResponse response) =>
            {
                if (response.Connection != ConnectionHandle)
                {
                    return;
                }
                responseReceived.Set();
            };

            try
            {
                CentralManager.BGAPIHostInternal.ConnectionUpdateResponse += onUpdateResponse;
                // The same interval is given as both minimum and maximum, so the host is asked for
                // exactly Parameters.Interval rather than a range.
                CentralManager.EnqueuePacket(CentralManager.BGAPIHostInternal.BuildConnectionUpdateCommand(ConnectionHandle, (ushort)Parameters.Interval, (ushort)Parameters.Interval, (ushort)Parameters.SlaveLatency, (ushort)Parameters.SupervisionTimeout), true);
                // If the response arrives in time, Start returns without completing the task and
                // leaves that to OnConnectionStatus.
                if (!responseReceived.WaitOne(500))
                {
                    CentralManager.Log.InfoFormat("Connection update response timeout");
                    base.Completed(BleResult.CentralConnectionUpdateResponseMissing, null);
                }
            }
            finally
            {
                // Runs whether or not the wait timed out.
                CentralManager.BGAPIHostInternal.ConnectionUpdateResponse -= onUpdateResponse;
            }
        }

        private void OnConnectionStatus(Object sender, ConnectionEstablishedEvent e)
        {
            // Status events for other connections on the same dongle are ignored.
            if (e.Handle != ConnectionHandle)
            {
                return;
            }
            // Any mismatch, such as a reported interval that differs from the requested one,
            // counts as a rejection.
            if (!new ParameterSet(e.Interval, e.Latency, e.Timeout).Equals(Parameters))
            {
                base.Completed(BleResult.ConnectionParameterUpdateRejected, null);
                return;
            }
            base.Completed(BleResult.BleSuccess, null);
        }

        protected override void Cleanup()
        {
            CentralManager.BGAPIHostInternal.ConnectionStatusChanged -= OnConnectionStatus;
            base.Cleanup();
        }

        public override String ToString()
        {
            return string.Format("Update connection parameters (Connection:0x{0:X2} {1})", Peripheral.ConnectionHandle, Parameters);
        }
    }
}
