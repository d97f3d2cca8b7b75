/*
 * Ends the link to one peripheral by sending a GAPC disconnect command for its connection handle
 * and waiting for the matching disconnect indication. Start succeeds at once when the peripheral
 * is already disconnected. Otherwise it copies the handle, subscribes to received frames and sends
 * the command with the remote-user-terminated reason. Cleanup removes the frame handler.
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
    internal sealed class DisconnectTask : ConnectionTaskBase
    {
        /// <summary>
        /// Copied from the peripheral in Start; it is used both to filter incoming frames and to
        /// match the disconnect indication.
        /// </summary>
        private ushort connectionHandle;

        internal DisconnectTask(Central central, Peripheral context)
            : base(central, context)
        {
        }

        private void OnFrameReceived(object sender, FrameReceivedEventArgs e)
        {
            // GAPC and GATTC frames for another connection instance are dropped, while frames from
            // other task types go on to the message check.
            if (e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC || e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)
                if (e.Frame.SourceTask.Instance != this.connectionHandle) return;
            if (e.Frame.Id == MessageId.GAPC_DISCONNECT_IND)
            {
                var disconnectInd = e.Frame.ParameterObject as GapcDisconnectInd;
                if (disconnectInd == null) throw new Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
                // An indication for a different handle is ignored, and the task keeps waiting.
                if (disconnectInd.Conhdl == this.connectionHandle) base.Completed(BleResult.Success, null);
            }
        }

        protected override void Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            // There is nothing to send for a link that is already down, so the task succeeds
            // without subscribing to frames.
            if (this.Connection.State == State.Disconnected)
            {
                base.Completed(BleResult.Success, null);
                return;
            }
            // The handle is copied before sending, so the filter and the ToString output can
            // differ if the peripheral's handle changes later.
            this.connectionHandle = this.Connection.Connection;
            this.Central.Dongle.FrameReceived += this.OnFrameReceived;
            this.Central.Dongle.TransmitFrame(new Frame(MessageId.GAPC_DISCONNECT_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPC, (byte)this.connectionHandle), new GapcDisconnectCmd(GapcOperation.GAPC_DISCONNECT, DisconnectionReason.CO_ERROR_REMOTE_USER_TERM_CON)));
        }

        public override bool IsParallelExecutionProhibited(ITask task)
        {
            // Uses the same exclusion list as ConnectTask, so it never overlaps scans, connects,
            // pairing, encryption or another disconnect.
            if (task.GetType() == typeof(StartScanForDevices) || task.GetType() == typeof(StopScanForDevices) || task.GetType() == typeof(ConnectTask) || task.GetType() == typeof(DisconnectTask) || task.GetType() == typeof(AuthenticateTask) || task.GetType() == typeof(EncryptTask)) return true;
            return false;
        }

        protected override void Cleanup()
        {
            this.Central.Dongle.FrameReceived -= this.OnFrameReceived;
            base.Cleanup();
        }

        public override string ToString()
        {
            // X2 pads to at least two hex digits: handle 1 prints as 0x01, and handle 0x1234
            // prints as 0x1234.
            return string.Format("Disconnect (Connection:0x{0:X2})", this.Connection.Connection);
        }
    }
}
