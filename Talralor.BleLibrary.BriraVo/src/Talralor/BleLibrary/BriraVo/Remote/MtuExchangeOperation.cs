/*
 * Runs an ATT MTU exchange on an open connection through the dongle and waits for the outcome in
 * the frames the dongle reports. Start checks the connection, records its index, subscribes to
 * FrameReceived and sends the command. OnFrameReceived filters frames by connection and completes
 * the operation on a failure status, on the MTU-changed indication or on disconnection. Cleanup
 * removes the handler, and Mtu holds the negotiated value after success.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;

namespace Talralor.BleLibrary.BriraVo.Remote
{
    internal sealed class MtuExchangeOperation : ConnectionTaskBase
    {
        /// <summary>
        /// Mtu exchanged with a remote peer
        /// </summary>
        public ushort Mtu;

        /// <summary>
        /// The task of the GATTC of the remote peer
        /// </summary>
        private ushort connectionIndex;
        private ushort ConnectionIndex
        {
            get { return this.connectionIndex; }
            set { this.connectionIndex = value; }
        }
        internal MtuExchangeOperation(Local.Central central, Peripheral context)
            : base(central, context)
        {
        }
        /// <summary>
        /// Completes at once with NotConnected and sends nothing when the link is down.
        /// </summary>
        protected override void Start(CancellationToken cancellationToken = default(CancellationToken))
        {            
            if (!this.Connection.IsConnected)
            {
                this.Completed(BleResult.NotConnected, null);
                return;
            }

            this.ConnectionIndex = this.Connection.Connection;

            // Subscribing before transmitting means a reply that arrives quickly is not lost.
            this.Central.Dongle.FrameReceived += this.OnFrameReceived;
            // The command goes from the application task to the GATTC task instance given by the
            // connection index, cast to a byte.
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GATTC_EXC_MTU_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GATTC, (Byte)this.ConnectionIndex), (IEncodable)new GattcExcMtuCmd(GattcOperation.GATTC_MTU_EXCH, 0)));
        }

        private void OnFrameReceived(Object sender, FrameReceivedEventArgs e)
        {
            // Only GAPC and GATTC frames for another connection instance are dropped. Frames from
            // other task types still reach the switch below.
            if ((e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC) && 
                e.Frame.SourceTask.Instance != this.ConnectionIndex)
                return;

            switch (e.Frame.Id)
            {
                case MessageId.GATTC_CMP_EVT:
                    GattcCmpEvt gattcCmpEvt = e.Frame.ParameterObject as GattcCmpEvt;
                    if (gattcCmpEvt == null)
                        throw new Exception(String.Format("Unexpected object type for message {0}", e.Frame.Id));

                    if (gattcCmpEvt.Operation == GattcOperation.GATTC_MTU_EXCH)
                    {                        
                        // A zero status does not complete the operation. Success is reported only
                        // by GATTC_MTU_CHANGED_IND.
                        if (gattcCmpEvt.Status != 0)
                            this.Completed(Local.Central.ConvertHostStackErrorCode(gattcCmpEvt.Status), null);                        
                    }
                    break;

                case MessageId.GATTC_MTU_CHANGED_IND:
                    GattcMtuChangedInd gattcMtuChanged = e.Frame.ParameterObject as GattcMtuChangedInd;
                    if (gattcMtuChanged == null)
                        throw new Exception(String.Format("Unexpected object type for message {0}", e.Frame.Id));

                    // Mtu is stored before Completed so the value is already set when completion
                    // is signalled.
                    this.Mtu = gattcMtuChanged.Mtu;
                    this.Completed(BleResult.Success, null);
                    break;

                case MessageId.GAPC_DISCONNECT_IND:
                    GapcDisconnectInd gapcDisconnectInd = e.Frame.ParameterObject as GapcDisconnectInd;
                    if (gapcDisconnectInd == null)
                        throw new Exception(String.Format("Unexpected object type for message {0}", e.Frame.Id));

                    // Disconnections of other connections are ignored, and this operation keeps
                    // waiting.
                    if (gapcDisconnectInd.Conhdl == this.ConnectionIndex)
                        this.Completed(BleResult.PeerConnectionLost, null);
                    break;
            }
        }

        protected override void Cleanup()
        {
            this.Central.Dongle.FrameReceived -= this.OnFrameReceived;
            base.Cleanup();
        }

        public override string ToString()
        {
            return String.Format("Exchange ATT MTU (Connection:{0})", this.Connection.Connection);
        }
    }
}
