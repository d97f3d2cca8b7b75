/*
 * Drives a connection to one peripheral as a short exchange of frames with the dongle. Start
 * resets the handle and flags, subscribes to received frames and sends a cancel command.
 * OnFrameReceived then reacts to GAPM completion events and to the GAPC connection request
 * indication, sending the start-connection command and the confirmation in turn. The task succeeds
 * once both the auto-connection completion and the confirmation have happened, in either order,
 * and fails as soon as the auto connection reports an error status. OnCompleted sends another
 * cancel on any result other than Success or LinkLost, and Cleanup removes the frame handler.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.Utility;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;

namespace Talralor.BleLibrary.BriraVo.Remote
{
    /// <summary>
    /// Connects to the remote at this.Connection.Address. It cancels any running air operation, starts an
    /// auto connection to that one address, and confirms the link with the stored bond's auth
    /// level. It succeeds only after both the connection completion and the confirmation.
    /// </summary>
    internal sealed class ConnectTask : ConnectionTaskBase
    {
        /// <summary>
        /// Stays 0xFFFF until a connection request indication supplies the real handle; callers
        /// read it after the task succeeds.
        /// </summary>
        private ushort connectionHandle;
        /// <summary>
        /// Stays null until the connection request indication arrives; then it holds that
        /// indication's interval, latency and supervision timeout.
        /// </summary>
        private ParameterSet connectionParameters;
        /// <summary>
        /// Set by the auto-connection completion event, while connectionConfirmed is set once the
        /// confirmation frame has been sent. Success needs both, because the two events can arrive
        /// in either order.
        /// </summary>
        private bool connectionCompleted;
        private bool connectionConfirmed;

        public ushort ConnectionHandle
        {
            get { return this.connectionHandle; }
            private set { this.connectionHandle = value; }
        }

        public ParameterSet ConnectionParameters
        {
            get { return this.connectionParameters; }
            private set { this.connectionParameters = value; }
        }

        internal ConnectTask(Central central, Peripheral context)
            : base(central, context)
        {
        }

        protected override void Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Every value is reset at start, so completion depends only on events received during
            // this run.
            this.ConnectionHandle = 0xFFFF;
            this.ConnectionParameters = null;
            this.connectionCompleted = false;
            this.connectionConfirmed = false;
            // The handler is subscribed before the cancel is sent, so the completion event for the
            // cancel cannot be missed.
            this.Central.Dongle.FrameReceived += this.OnFrameReceived;
            // Cancelling first clears any running air operation, and the completion event for this
            // cancel is what starts the connection in OnFrameReceived.
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_CANCEL_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmCancelCmd(GapmOperationFlags.GAPM_CANCEL)));
        }

        public override bool IsParallelExecutionProhibited(ITask task)
        {
            // Never runs alongside any scanning, connect, disconnect, pairing or encrypting task,
            // including another ConnectTask.
            if (task.GetType() == typeof(StartScanForDevices) || task.GetType() == typeof(StopScanForDevices) || task.GetType() == typeof(ConnectTask) || task.GetType() == typeof(DisconnectTask) || task.GetType() == typeof(AuthenticateTask) || task.GetType() == typeof(EncryptTask)) return true;
            return false;
        }

        private void OnFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            switch (e.Frame.Id)
            {
                case MessageId.GAPM_CMP_EVT:
                    var cmpEvt = e.Frame.ParameterObject as GapmCmpEvt;
                    // Any other parameter type for this message id throws from inside the event
                    // handler.
                    if (cmpEvt == null) throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    switch (cmpEvt.Operation)
                    {
                        // A completion for either the cancel or an active scan means the air
                        // operation is free, so the auto connection to this one address starts
                        // next; the 1 is the number of addresses in the list.
                        case GapmOperationFlags.GAPM_CANCEL:
                        case GapmOperationFlags.GAPM_SCAN_ACTIVE:
                            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_START_CONNECTION_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmStartConnectionCmd(new GapmAirOperation(GapmOperationFlags.GAPM_CONNECTION_AUTO, GapmOwnAddrSrc.GAPM_STATIC_ADDR, 0), BleConfiguration.ConnectScanInterval, BleConfiguration.ConnectScanWindow, BleConfiguration.ConnectMinInterval, BleConfiguration.ConnectMaxInterval, BleConfiguration.ConnectSlaveLatency, BleConfiguration.ConnectSupervisionTimeout, BleConfiguration.MinConnectionEventLength, BleConfiguration.MaxConnectionEventLength, 1, new GapBdaddrArray(new GapBdaddr[] { this.Connection.Address.ConvertToBriraVo() }))));
                            break;
                        case GapmOperationFlags.GAPM_CONNECTION_AUTO:
                            // A failed auto connection ends the task with the status converted to
                            // a BleResult, without waiting for a confirmation; OnCompleted then
                            // sends a cancel.
                            if (cmpEvt.Status != HostStackErrorCode.GAP_ERR_NO_ERROR)
                            {
                                base.Completed(Central.ConvertHostStackErrorCode(cmpEvt.Status), null);
                                break;
                            }
                            this.connectionCompleted = true;
                            // Example: if the confirmation was already sent, connectionConfirmed
                            // is true, so this completion event ends the task with Success.
                            if (this.connectionCompleted && this.connectionConfirmed) base.Completed(BleResult.Success, null);
                            break;
                    }
                    break;
                case MessageId.GAPC_CONNECTION_REQ_IND:
                    var reqInd = e.Frame.ParameterObject as GapcConnectionReqInd;
                    if (reqInd == null) throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                    // The handle and link parameters from the peripheral's request are stored
                    // before the request is confirmed.
                    this.ConnectionHandle = reqInd.Conhdl;
                    this.ConnectionParameters = new ParameterSet(reqInd.ConInterval, reqInd.ConLatency, reqInd.SupTo);
                    var bondStore = (BondManager)this.Central.BondManager;
                    // With no stored bond for this address, the link is confirmed with
                    // GAP_AUTH_NONE.
                    var bond = bondStore.LookupBond(this.Connection.Address);
                    this.ConfirmConnection(this.ConnectionHandle, bond != null ? bond.Auth : GapAuth.GAP_AUTH_NONE);
                    break;
            }
        }

        private void ConfirmConnection(ushort handle, GapAuth auth)
        {
            // The GAPC destination instance is the handle cast to a byte. Only auth varies between
            // calls; the other fields are fixed values.
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_CONNECTION_CFM, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)handle), new GapcConnectionCfm(new GapSecKey(new byte[16]), 0, new GapSecKey(new byte[16]), 0, auth, 0, 0)));
            this.connectionConfirmed = true;
            // Example: if the auto-connection completion arrived first, this confirmation finishes
            // the task with Success.
            if (this.connectionCompleted && this.connectionConfirmed) base.Completed(BleResult.Success, null);
        }

        protected override void OnCompleted(BleResult result)
        {
            // Success and LinkLost leave the link alone. Any other result, such as an error status
            // from the auto connection, sends a cancel so that no connection attempt keeps
            // running.
            switch (result)
            {
                case BleResult.Success: 
                case BleResult.LinkLost:
                    break;
                default:
                    this.Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_CANCEL_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmCancelCmd(GapmOperationFlags.GAPM_CANCEL)));
                    break;
            }
        }

        protected override void Cleanup()
        {
            // Unsubscribes so that a finished task stops reacting to later frames.
            this.Central.Dongle.FrameReceived -= this.OnFrameReceived;
            base.Cleanup();
        }

        public override string ToString()
        {
            return "Connect (Address:" + this.Connection.Address.ToExtendedString() + ")";
        }
    }
}
