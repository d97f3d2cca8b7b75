/*
 * Starts an active BLE scan on the dongle with a GAPM start-scan command, and finishes when the
 * dongle reports a completion event for the scan operation. The result comes from the event's
 * status, converted by Central.ConvertHostStackErrorCode. Start subscribes to frames before
 * transmitting. Cleanup removes the subscription.
 */
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.BriraVo.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Local {
  sealed class StartScanForDevices: TaskBase {
    #region Properties
    private ILog Log {get {return Central.Log;}}
    private Central Central {get; set;}
    #endregion Properties

    #region Constructors
    internal StartScanForDevices(Central central) {
      Central = central;
    }
    #endregion Constructors

    #region TaskBase
    protected override void Start(CancellationToken cancellationToken = default(CancellationToken)) {
      Central.Dongle.FrameReceived += DongleOnFrameReceived;
      // The scan uses the static own address, observer mode and a policy that accepts all
      // advertisers. Interval and window come from BleConfiguration. Duplicate filtering is
      // enabled only when BleConfiguration.FilterScanDuplicates is set.
      Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_START_SCAN_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmStartScanCmd(new GapmAirOperation(GapmOperationFlags.GAPM_SCAN_ACTIVE, GapmOwnAddrSrc.GAPM_STATIC_ADDR, 0), BleConfiguration.SearchScanInterval, BleConfiguration.SearchScanWindow, GapScanMode.GAP_OBSERVER_MODE, ScanFilterPolicy.SCAN_ALLOW_ADV_ALL, (BleConfiguration.FilterScanDuplicates ? ScanDupFilterPolicy.SCAN_FILT_DUPLIC_EN : ScanDupFilterPolicy.SCAN_FILT_DUPLIC_DIS))));
    }
    /// <summary>
    /// This task is blocked alongside initialization, configuration, TX power, connect, disconnect
    /// and both scan tasks, including another StartScanForDevices, so two scan starts never
    /// overlap.
    /// </summary>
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
        if(msg.Operation == GapmOperationFlags.GAPM_SCAN_ACTIVE) {
          // Unlike the other local tasks, this one can fail based on the dongle's reported status,
          // not only on a frame type mismatch.
          Completed(Central.ConvertHostStackErrorCode(msg.Status));
        }
      }
    }
    protected override void Cleanup() {
      Central.Dongle.FrameReceived -= DongleOnFrameReceived;
      base.Cleanup();
    }
    public override string ToString() {
      return "Start scan for devices";
    }
    #endregion TaskBase
  }
}
