/*
 * Runs the dongle's start-up handshake as a chain of request and response frames: reset, then
 * application version query, then local device address query. Each reply arrives in
 * DongleOnFrameReceived, which sends the next request. The reset completion triggers the version
 * request. The version response is logged and recorded and then triggers the address request. The
 * address indication sets LocalBluetoothAddress. The completion of the address query finishes the
 * task. Everything learned along the way is kept in SystemInformation for callers to read after
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.App;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo.Local {
  sealed class InitializeCommunication: TaskBase {
    #region Properties
    private ILog Log {get {return Central.Log;}}
    private Central Central {get; set;}
    public BluetoothAddress LocalBluetoothAddress {get; set;}
    /// <summary>
    /// Holds one key per reported item, seven from the version response plus "Local Address".
    /// SetTxPower looks up the "App Version" and "RWIP Firmware Version" keys by these exact names.
    /// </summary>
    public IDictionary<string, string> SystemInformation {get; private set;}
    #endregion Properties
    #region Constructors
    internal InitializeCommunication(Central central) {
      Central = central;
      SystemInformation = new Dictionary<string, string>();
    }
    #endregion Constructors
    #region Private methods
    /// <summary>
    /// Any frame of a handled type whose parameter object is not the expected class throws. Frames
    /// with other IDs, and GAPM completion events for other operations, are ignored.
    /// </summary>
    private void DongleOnFrameReceived(object sender, FrameReceivedEventArgs e) {
      switch(e.Frame.Id) {
      case MessageId.GAPM_CMP_EVT: {
        var msg = e.Frame.ParameterObject as GapmCmpEvt;
        if(msg == null) {
          throw new System.Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
        }
        switch(msg.Operation) {
        case GapmOperationFlags.GAPM_RESET:
          // Sending the version request only after the reset completes makes sure the query
          // reaches a freshly reset dongle.
          Central.Dongle.TransmitFrame(new Frame(MessageId.APP_VERSION_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_APP), new AppVersionCmd()));
          break;
        // The task completes here, so the address indication must arrive before this event. If it
        // does not, LocalBluetoothAddress is still null when the task finishes.
        case GapmOperationFlags.GAPM_GET_DEV_BDADDR:
          Completed(BleResult.Success);
          break;
        }
        break;
      }
      case MessageId.APP_VERSION_RESP: {
        var msg = e.Frame.ParameterObject as AppVersionResp;
        if(msg == null) {
          throw new System.Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
        }
        Log.InfoFormat("App ID: {0}", msg.AppId);
        Log.InfoFormat("App Version: {0}", msg.AppVersion);
        Log.InfoFormat("RWIP Firmware Version: {0}", msg.RwipFirmwareVersion);
        Log.InfoFormat("RWIP Hardware Version: {0}", msg.RwipHardwareVersion);
        Log.InfoFormat("System Library Version: {0}", msg.SystemLibraryVersion);
        Log.InfoFormat("RSL10 Chip ID: {0}", msg.RSL10ChipId);
        Log.InfoFormat("RSL10 ROM Version: {0}", msg.RSL10RomVersion);
        // Dictionary.Add throws on a key that already exists, so a second version response within
        // one run would raise an exception. This is why Start clears the dictionary first.
        SystemInformation.Add("App ID", msg.AppId);
        SystemInformation.Add("App Version", msg.AppVersion);
        SystemInformation.Add("RWIP Firmware Version", msg.RwipFirmwareVersion);
        SystemInformation.Add("RWIP Hardware Version", msg.RwipHardwareVersion);
        SystemInformation.Add("System Library Version", msg.SystemLibraryVersion);
        SystemInformation.Add("RSL10 Chip ID", msg.RSL10ChipId);
        SystemInformation.Add("RSL10 ROM Version", msg.RSL10RomVersion);
        // The address query is sent only after the version details are stored, which keeps the
        // three steps strictly in sequence.
        Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_GET_DEV_INFO_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmGetDevInfoCmd(GapmOperationFlags.GAPM_GET_DEV_BDADDR)));
        break;
      }
      case MessageId.GAPM_DEV_BDADDR_IND: {
        var msg = e.Frame.ParameterObject as GapmDevBdaddrInd;
        if(msg == null) {
          throw new System.Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
        }
        // The address bytes arrive in the reverse of the order BluetoothAddress expects, so they
        // are reversed. Any address type other than ADDR_PUBLIC is flagged as random.
        LocalBluetoothAddress = new BluetoothAddress(msg.Addr.Addr.ArrayInst.Reverse().ToArray(), msg.Addr.AddrType != GapAddrType.ADDR_PUBLIC);
        Log.InfoFormat("Local Address: {0}", LocalBluetoothAddress.ToExtendedString());
        SystemInformation.Add("Local Address", LocalBluetoothAddress.ToExtendedString());
        break;
      }
      }
    }
    #endregion Private methods
    #region TaskBase
    protected override void Start(CancellationToken cancellationToken = default(CancellationToken)) {
      // Clearing previous results lets the task be started again without duplicate-key failures or
      // a stale address from an earlier run.
      SystemInformation.Clear();
      LocalBluetoothAddress = null;
      Central.Dongle.FrameReceived += DongleOnFrameReceived;
      Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_RESET_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new byte[]{ (byte)GapmOperationFlags.GAPM_RESET }));
    }
    protected override void Cleanup() {
      Central.Dongle.FrameReceived -= DongleOnFrameReceived;
      base.Cleanup();
    }
    public override string ToString() {
      return "Initialize communication";
    }
    #endregion TaskBase
  }
}
