/*
 * Asks the controller to switch a live connection's transmit and receive PHYs, completing with a
 * BleResult. Start captures the connection handle, subscribes MessageReceived to the dongle's
 * frames and sends one GAPC_SET_PHY command whose rates come from ConvertTorawphy. The task ends
 * on a disconnect of this handle, on a failed GAPC_SET_PHY completion, or with success on
 * GAPC_LE_PHY_IND. Cleanup then detaches the handler. Only the 1M and 2M PHYs can be requested.
 */
using System;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Local;
using Talralor.BleLibrary.Remote;

namespace Talralor.BleLibrary.BriraVo.Remote
{
#pragma warning disable 1591
    internal sealed class UpdatePhysTask : ConnectionTaskBase
    {
        /// <summary>
        /// Tx and Rx are converted separately, so the two directions may ask for different rates.
        /// </summary>
        public PhySet PhySet { get; private set; }
        private ushort ConnectionHandle { get; set; }

        internal UpdatePhysTask(Central central, Peripheral connection, PhySet physet) : base(central, connection)
        {
            PhySet = physet;
        }

        protected override void Start(CancellationToken ct = new CancellationToken())
        {
            if (!Connection.IsConnected)
            {
                Completed(BleResult.CONNECTION_DOES_NOT_EXIST);
                return;
            }

            // The handle is stored before subscribing, so the frame filter never compares against
            // an unset value.
            ConnectionHandle = Connection.Connection;
            Central.Dongle.FrameReceived += MessageReceived;
            // ConvertTorawphy runs while the command is built, so an unsupported PHY throws out of
            // Start before TransmitFrame is called.
            Central.Dongle.TransmitFrame(
                new Frame(
                    (MessageId)3631,
                    new TaskId(TaskType.TASK_ID_APP),
                    new TaskId(TaskType.TASK_ID_GAPC, (byte)ConnectionHandle),
                    new GapcSetPhyCmd(
                        GapcOperation.GAPC_SET_PHY,
                        ConvertTorawphy(PhySet.Tx),
                        ConvertTorawphy(PhySet.Rx))));
        }

        private void MessageReceived(object sender, FrameReceivedEventArgs e)
        {
            // Frames from GAPC or GATTC tasks of another connection instance are dropped; frames
            // from other task types pass on to the switch.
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

                    if (disconnectInd.Conhdl != ConnectionHandle)
                        break;

                    Completed(BleResult.DISCONNECTED);
                    break;
                }
                case MessageId.GAPC_CMP_EVT:
                {
                    if (!(e.Frame.ParameterObject is GapcCmpEvt cmpEvt))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    // Only a failed GAPC_SET_PHY completion ends the task here; a successful one
                    // is left waiting for GAPC_LE_PHY_IND.
                    if (cmpEvt.Operation != GapcOperation.GAPC_SET_PHY ||
                        cmpEvt.Status == HostStackErrorCode.GAP_ERR_NO_ERROR)
                        break;

                    Completed(Central.ConvertHostStackErrorCode(cmpEvt.Status));
                    break;
                }
                case MessageId.GAPC_LE_PHY_IND:
                {
                    // Only the parameter type is checked; the PHYs it reports are not read or
                    // compared with PhySet, so the indication's arrival alone means success.
                    if (!(e.Frame.ParameterObject is GapcLePhyInd))
                        throw new Exception($"Unexpected object type for message {e.Frame.Id}");

                    Completed(BleResult.Success);
                    break;
                }
            }
        }

        protected override void Cleanup()
        {
            // Removes the subscription made in Start, then lets the base class finish its own
            // cleanup.
            Central.Dongle.FrameReceived -= MessageReceived;
            base.Cleanup();
        }

        public override string ToString() => $"Update phy (Connection:{Connection.Connection})";

        /// <summary>
        /// Maps the library's PHY value to the driver's rate: Phy1M becomes GAP_RATE_LE_1MBPS and
        /// Phy2M becomes GAP_RATE_LE_2MBPS. Both coded PHYs throw NotSupportedException, and any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        private GapRate ConvertTorawphy(BleLibrary.Remote.Phy phy)
        {
            switch (phy)
            {
                case BleLibrary.Remote.Phy.Phy1M:
                    return GapRate.GAP_RATE_LE_1MBPS;
                case BleLibrary.Remote.Phy.Phy2M:
                    return GapRate.GAP_RATE_LE_2MBPS;
                case BleLibrary.Remote.Phy.PhyCodedS2:
                    throw new NotSupportedException("PHY CodedS2 is not supported");
                case BleLibrary.Remote.Phy.PhyCodedS8:
                    throw new NotSupportedException("PHY CodedS8 is not supported");
                default:
                    throw new ArgumentOutOfRangeException(nameof(phy), phy, null);
            }
        }
    }
#pragma warning restore 1591
}
