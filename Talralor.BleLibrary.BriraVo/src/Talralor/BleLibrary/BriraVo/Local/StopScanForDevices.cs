/*
 * Stops a running scan by sending a GAPM cancel command and finishes when the dongle reports
 * completion. Start subscribes to frames before transmitting. DongleOnFrameReceived ends the task,
 * and Cleanup removes the subscription. The task uses the same exclusion list as
 * StartScanForDevices, so scan start and stop never run alongside each other or alongside
 * connection and setup tasks.
 */
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Local {
  sealed class StopScanForDevices: TaskBase {
    #region Properties
    private ILog Log {get {return Central.Log;}}
    private Central Central {get; set;}
    #endregion Properties

    #region Constructors
    internal StopScanForDevices(Central central) {
      Central = central;
    }
    #endregion Constructors

    #region TaskBase
    protected override void Start(CancellationToken cancellationToken = default(CancellationToken)) {
      Central.Dongle.FrameReceived += DongleOnFrameReceived;
      Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_CANCEL_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmCancelCmd(GapmOperationFlags.GAPM_CANCEL)));
    }
    public override bool IsParallelExecutionProhibited(ITask otherTask) {
      if(otherTask.GetType() == typeof(InitializeCommunication) || otherTask.GetType() == typeof(ConfigureDongle) || otherTask.GetType() == typeof(SetTxPower) || otherTask.GetType() == typeof(ConnectTask) || otherTask.GetType() == typeof(DisconnectTask) || otherTask.GetType() == typeof(StartScanForDevices) || otherTask.GetType() == typeof(StopScanForDevices)) {
        return true;
      }
      return false;
    }
    private void DongleOnFrameReceived(object sender, FrameReceivedEventArgs e) {
      if(e.Frame.Id == MessageId.GAPM_CMP_EVT) {
        var msg = e.Frame.ParameterObject as GapmCmpEvt;
        if(msg == null) {
          throw new System.Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
        }
        switch(msg.Operation) {
        // Both the cancel's own completion and the scan operation's completion end the task with
        // Success, whichever arrives first. The status of either event is not checked.
        case GapmOperationFlags.GAPM_CANCEL:
        case GapmOperationFlags.GAPM_SCAN_ACTIVE:
          Completed(BleResult.Success);
          break;
        }
      }
    }
    protected override void Cleanup() {
      Central.Dongle.FrameReceived -= DongleOnFrameReceived;
      base.Cleanup();
    }
    public override string ToString() {
      return "Stop scan for devices";
    }
    #endregion TaskBase
  }
}
