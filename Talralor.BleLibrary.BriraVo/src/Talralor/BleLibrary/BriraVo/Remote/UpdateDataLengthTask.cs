/*
 * Requests a new LE packet size on a live connection and records the data length the controller
 * reports back. Start captures the connection handle, subscribes MessageReceived to the dongle and
 * transmits a single GAPC_SET_LE_PKT_SIZE command built from ConnectionLatency. MessageReceived
 * then ends the task on a disconnect of this handle or on an error completion of that operation.
 * The packet-size indication also ends it, filling DataLength before reporting success. Cleanup
 * removes the subscription.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.BriraVo.Remote
{
#pragma warning disable 1591
    internal sealed class UpdateDataLengthTask : ConnectionTaskBase
    {
        public ushort ConnectionInterval { get; private set; }
        public ushort ConnectionLatency { get; private set; }
        /// <summary>
        /// Null until a GAPC_LE_PKT_SIZE_IND arrives; it then holds the indication's MaxRxOctets
        /// and MaxTxOctets, passed in that order.
        /// </summary>
        public DataLengthSet DataLength { get; private set; }

        /// <summary>
        /// Set from the connection in Start before subscribing; it serves both as the GAPC
        /// destination instance and as the filter for incoming frames.
        /// </summary>
        private ushort ConnectionHandle { get; set; }

        internal UpdateDataLengthTask(Central central, Peripheral connection, ushort connectionInterval, ushort connectionLatency) : base(central, connection)
        {
            ConnectionInterval = connectionInterval;
            ConnectionLatency = connectionLatency;
        }

        protected override void Start(CancellationToken ct = new CancellationToken())
        {
            if (!Connection.IsConnected)
            {
                Completed(BleResult.CONNECTION_DOES_NOT_EXIST);
                return;
            }

            ConnectionHandle = Connection.Connection;
            Central.Dongle.FrameReceived += MessageReceived;
            // The second value is 8 * (14 + ConnectionLatency). With 27 that gives 8 * 41 = 328,
            // and with 251 it gives 2120. The ushort cast wraps for ConnectionLatency above 8177.
            Central.Dongle.TransmitFrame(
                new Frame(
                    (MessageId)3627,
                    new TaskId(TaskType.TASK_ID_APP),
                    new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle),
                    new GapcSetLePktSizeCmd(
                        GapcOperation.GAPC_SET_LE_PKT_SIZE,
                        (ushort)ConnectionLatency,
                        (ushort)(8 * (14 + ConnectionLatency)))));
        }

        private void MessageReceived(object sender, FrameReceivedEventArgs e)
        {
            // Frames from GAPC or GATTC tasks of another connection instance are dropped; frames
            // from other task types still reach the switch.
            if (((e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC) ||
                 (e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)) &&
                e.Frame.SourceTask.Instance != ConnectionHandle)
                return;

            switch (e.Frame.Id)
            {
                case MessageId.GAPC_DISCONNECT_IND:
                {
                    if(!(e.Frame.ParameterObject is GapcDisconnectInd disconnectInd))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    // The handle carried inside the indication is compared too, so only this
                    // link's disconnect ends the task.
                    if (disconnectInd.Conhdl != ConnectionHandle)
                        break;

                    Completed(BleResult.DISCONNECTED);
                    break;
                }
                case MessageId.GAPC_CMP_EVT:
                {
                    if (!(e.Frame.ParameterObject is GapcCmpEvt cmpEvt))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    // Only a failed completion of the packet-size operation ends the task here; a
                    // successful one waits for the indication.
                    if (cmpEvt.Operation != GapcOperation.GAPC_SET_LE_PKT_SIZE ||
                        cmpEvt.Status == HostStackErrorCode.GAP_ERR_NO_ERROR)
                        break;
                    
                    Completed(Central.ConvertHostStackErrorCode(cmpEvt.Status));
                    break;
                }
                case MessageId.GAPC_LE_PKT_SIZE_IND:
                {
                    if (!(e.Frame.ParameterObject is GapcLePktSizeInd packetInd))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");
                    
                    // Any packet-size indication for this connection is taken as the result,
                    // whatever sizes it reports.
                    DataLength = new DataLengthSet(
                        packetInd.MaxRxOctets,
                        packetInd.MaxTxOctets);

                    Completed(BleResult.Success);
                    break;
                }
            }
        }

        protected override void Cleanup()
        {
            // Detaches the handler added in Start before the base cleanup runs.
            Central.Dongle.FrameReceived -= MessageReceived;
            base.Cleanup();
        }

        /// <summary>
        /// Prints the handle in decimal, unlike the hex form used by the parameter-update task.
        /// </summary>
        public override string ToString() => $"Update data length (Connection:{Connection.Connection})";
    }
#pragma warning restore 1591
}
