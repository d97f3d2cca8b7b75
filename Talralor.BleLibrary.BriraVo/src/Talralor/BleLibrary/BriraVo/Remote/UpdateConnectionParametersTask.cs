/*
 * Asks the controller to change a live connection's interval, slave latency and supervision
 * timeout, and finishes with a BleResult once the outcome is known. Start records the connection
 * handle, subscribes MessageReceived to the dongle's frames and transmits one GAPC
 * parameter-update command. From then on, MessageReceived decides completion from the frames that
 * come back. An error completion, a disconnect of this handle or the parameter-updated indication
 * each end the task, but a successful command completion alone does not. Cleanup removes the frame
 * subscription.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Local;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;

namespace Talralor.BleLibrary.BriraVo.Remote
{
#pragma warning disable 1591
	internal sealed class UpdateConnectionParametersTask : ConnectionTaskBase
    {
        public ParameterSet NewConnectionParameters { get; private set; }
        /// <summary>
        /// Copied from the connection in Start and used both as the GAPC destination instance and
        /// to filter incoming frames; it stays zero until Start runs.
        /// </summary>
        private ushort ConnectionHandle { get; set; }

        internal UpdateConnectionParametersTask(Central central, Peripheral connection, ParameterSet newParameters ) : base(central, connection)
        {
            NewConnectionParameters = newParameters;
        }

        private void MessageReceived(object sender, FrameReceivedEventArgs e)
        {
            // Frames from GAPC or GATTC tasks that belong to another connection instance are
            // dropped. Frames from any other task type fall through to the switch, where only the
            // three message ids below have an effect.
            if (((e.Frame.SourceTask.Type == TaskType.TASK_ID_GAPC) ||
                 (e.Frame.SourceTask.Type == TaskType.TASK_ID_GATTC)) &&
                e.Frame.SourceTask.Instance != ConnectionHandle)
                return;

            switch (e.Frame.Id)
            {
                case MessageId.GAPC_DISCONNECT_IND:
                {
                    if (!(e.Frame.ParameterObject is GapcDisconnectInd disconnectInd))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    // The indication's own handle is checked as well, so a disconnect of another
                    // link that arrives through a non-connection task is ignored.
                    if (disconnectInd.Conhdl != ConnectionHandle)
                        break;

                    Completed(BleResult.DISCONNECTED);
                    break;
                }
                case MessageId.GAPC_CMP_EVT:
                {
                    if (!(e.Frame.ParameterObject is GapcCmpEvt cmpEvt))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    // Completion events of other GAPC operations, such as those of a task running
                    // in parallel, are ignored.
                    if (cmpEvt.Operation != GapcOperation.GAPC_UPDATE_PARAMS)
                        break;
                    if (cmpEvt.Status != HostStackErrorCode.GAP_ERR_NO_ERROR)
                    {
                        Completed(Central.ConvertHostStackErrorCode(cmpEvt.Status));
                        break;
                    }

                    // A successful completion only acknowledges the command; the task stays open
                    // until GAPC_PARAM_UPDATED_IND or a disconnect arrives.
                    break;
                }
                case MessageId.GAPC_PARAM_UPDATED_IND:
                {
                    if (!(e.Frame.ParameterObject is GapcParamUpdatedInd paramUpdatedInd))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    var updatedInfo = new ParameterSet(
                        paramUpdatedInd.ConInterval, 
                        paramUpdatedInd.ConLatency,
                        paramUpdatedInd.SupTo);

                    // The values the link reports must equal the requested set. For example, a
                    // request for interval 24 answered with interval 30 completes with
                    // FAIL_ON_PERIPHERAL rather than Success.
                    if (updatedInfo.Equals(NewConnectionParameters) == false)
                    {
                        Completed(BleResult.FAIL_ON_PERIPHERAL);
                        break;
                    }

                    Completed(BleResult.Success);
                    break;
                }
            }
        }

        protected override void Start(CancellationToken ct = new CancellationToken())
        {
            if (!Connection.IsConnected)
            {
                Completed(BleResult.CONNECTION_DOES_NOT_EXIST);
                return;
            }

            // The handle is captured before subscribing, so MessageReceived never filters against
            // a stale value. The subscription comes before the transmit, so a reply that arrives
            // at once is not missed.
            ConnectionHandle = Connection.Connection;
            Central.Dongle.FrameReceived += MessageReceived;

            Log.Debug($"Update connection parameters... ({NewConnectionParameters})");
            // Interval fills both of the two consecutive interval slots, leaving the controller a
            // single value to use. The connection event lengths come from BleConfiguration, not
            // from the parameter set.
            Central.Dongle.TransmitFrame(
                new Frame(
                    (MessageId)3598,
                    new TaskId(TaskType.TASK_ID_APP),
                    new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle),
                    new GapcParamUpdateCmd(
                        GapcOperation.GAPC_UPDATE_PARAMS,
                        0,
                        (ushort)NewConnectionParameters.Interval,
                        (ushort)NewConnectionParameters.Interval,
                        (ushort)NewConnectionParameters.SlaveLatency,
                        (ushort)NewConnectionParameters.SupervisionTimeout,
                        BleConfiguration.MinConnectionEventLength,
                        BleConfiguration.MaxConnectionEventLength)));
        }

        /// <summary>
        /// This task must not run alongside the data length or PHY update tasks. All other task
        /// types may run in parallel.
        /// </summary>
        public override bool IsParallelExecutionProhibited(ITask task)
        {
            // The exact runtime type is compared; both classes are sealed, so this matches every
            // instance of them.
            if (task.GetType() == typeof(UpdateDataLengthTask) ||
                task.GetType() == typeof(UpdatePhysTask))
                return true;

            return false;
        }

        protected override void Cleanup()
        {
            // Unsubscribes the handler added in Start, so a finished task no longer reacts to
            // dongle frames.
            Central.Dongle.FrameReceived -= MessageReceived;
            base.Cleanup();
        }

        /// <summary>
        /// The handle is printed as hex with at least two digits, so handle 5 shows as 0x05.
        /// </summary>
        public override string ToString() => $"Update connection parameters (Connection:0x{Connection.Connection:X2} {NewConnectionParameters})";
    }
#pragma warning restore 1591
}
