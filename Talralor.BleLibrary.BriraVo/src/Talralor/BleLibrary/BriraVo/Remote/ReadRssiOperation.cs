/*
 * Reads the signal strength of one open connection by asking that connection's GAPC task for it
 * and waiting for the reply frames. Start checks the connection, saves its handle, subscribes to
 * the dongle's frame events and sends the request. OnFrameReceived filters frames by that saved
 * handle and completes the operation with a reading, a disconnect or a refused status. Cleanup
 * unsubscribes the handler.
 */
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;
using System;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Remote
{
    internal sealed class ReadRssiOperation : ConnectionTaskBase
    {
        private sbyte rssi;
        public sbyte Rssi { get { return rssi; } private set { rssi = value; } }
        private ushort connectionHandle;
        private ushort ConnectionHandle { get { return connectionHandle; } set { connectionHandle = value; } }

        internal ReadRssiOperation(Central central, Peripheral context)
            : base(central, context)
        {
        }

        /// <summary>
        /// Frames from GAPC or GATTC tasks carry the connection in their instance number, so frames
        /// for other connections are dropped. Frames from other task types go on to the switch, and
        /// any message not matched there is ignored.
        /// </summary>
        private void OnFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            if (e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC ||
                e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)
            {
                if (e.Frame.SourceTask.Instance != ConnectionHandle)
                    return;
            }
            switch (e.Frame.Id)
            {
                case MessageId.GAPC_DISCONNECT_IND:
                    var disconnected = e.Frame.ParameterObject as GapcDisconnectInd;
                    if (disconnected == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // A disconnect of some other connection leaves this operation waiting.
                    if (disconnected.Conhdl != ConnectionHandle)
                        return;
                    base.Completed(BleResult.Disconnected, null);
                    break;
                case MessageId.GAPC_CON_RSSI_IND:
                    var newReading = e.Frame.ParameterObject as GapcConRssiInd;
                    if (newReading == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // The reading is stored before completion is reported, so Rssi holds it by
                    // then.
                    Rssi = newReading.Rssi;
                    base.Completed(BleResult.Success, null);
                    break;
                case MessageId.GAPC_CMP_EVT:
                    var complete = e.Frame.ParameterObject as GapcCmpEvt;
                    if (complete == null)
                        throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // A success status does not complete the operation; the reading does. A refused
                    // read comes with no reading, so its status ends the operation.
                    if (complete.Operation == GapcOperation.GAPC_GET_CON_RSSI && complete.Status != HostStackErrorCode.GAP_ERR_NO_ERROR)
                        base.Completed(Central.ConvertHostStackErrorCode(complete.Status), null);
                    break;
            }
        }

        protected override void Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!Connection.IsConnected)
            {
                // Nothing is subscribed or sent in this case.
                base.Completed(BleResult.InvalidState, null);
                return;
            }
            // Saved before subscribing so the handler's filter compares frames against this
            // connection.
            ConnectionHandle = Connection.Connection;
            Central.Dongle.FrameReceived += OnFrameReceived;
            // The destination instance is the handle cast to a byte. It matches the handler's
            // instance check for handles up to 255.
            Central.Dongle.TransmitFrame(new Frame((MessageId)3589,
                                        new TaskId(TaskType.TASK_ID_APP),
                                        new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle),
                                        new GapcGetInfoCmd(GapcOperation.GAPC_GET_CON_RSSI)));
        }

        protected override void Cleanup()
        {
            // Frames that arrive after the operation ends no longer reach this handler.
            Central.Dongle.FrameReceived -= OnFrameReceived;
            base.Cleanup();
        }

        public override string ToString()
        {
            // X2 pads to at least two hex digits, so handle 5 prints as 0x05.
            return $"Read RSSI (Connection:0x{Connection.Connection:X2})";
        }
    }
}
