using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.App;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Local {
  sealed class SetTxPower: TaskBase {
    #region Properties
    private ILog Log {get {return Central.Log;}}
    private Central Central {get; set;}
    public int TxPower {get; private set;}
    #endregion Properties
    #region Constructors
    internal SetTxPower(Central central, int txPower) {
      Central = central;
      TxPower = txPower;
    }
    #endregion Constructors
    #region Private methods
    private void DongleOnFrameReceived(object sender, FrameReceivedEventArgs e) {
      if(e.Frame.Id == MessageId.APP_TX_PWR_RESP) {
        var inst = e.Frame.ParameterObject as AppTxPwrResp;
        if(inst == null) {
          throw new System.Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
        }
        // A status of exactly 1 counts as success. Any other value is logged as fatal and ends the
        // task with Fail.
        if(inst.Status == 1) {
          Completed(BleResult.Success);
        } else {
          Log.Fatal("Set Tx Power failed!");
          Completed(BleResult.Fail);
        }
      }
    }
    #endregion Private methods
    #region TaskBase
    protected override void Start(CancellationToken cancellationToken = default(CancellationToken)) {
      // The subscription is made before either command is built, so the response cannot arrive
      // unobserved.
      Central.Dongle.FrameReceived += DongleOnFrameReceived;

      string strAppVersion;
      string strFirmwareVersion;
      // Both dictionary entries must be present and must match exactly. If either is missing, the
      // else branch is taken and no exception is raised.
      if(Central.SystemInformation.TryGetValue("App Version", out strAppVersion) && Central.SystemInformation.TryGetValue("RWIP Firmware Version", out strFirmwareVersion) && strAppVersion.Equals("1.1.0") && strFirmwareVersion.Equals("8.4.11.0")) {
      AppTxPwrCmd.TxPowerLevel txPowerLevel;
      AppTxPwrCmd.TxPowerAtten txPowerAtten;

      // Positive settings select the level directly with no attenuation. Settings of zero and
      // below use the 0 dBm level minus an attenuation; for example, -9 becomes Level0dBm with
      // Atten9dBm.
      switch(TxPower) {
      case 6:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level6dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten0dBm;
        break;
      case 3:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level3dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten0dBm;
        break;
        case 0:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten0dBm;
          break;
        case -3:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten3dBm;
          break;
      case -6:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten6dBm;
        break;
      case -9:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten9dBm;
        break;
      case -12:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten12dBm;
        break;
        case -15:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten15dBm;
        break;
      case -18:
        txPowerLevel = AppTxPwrCmd.TxPowerLevel.Level0dBm;
        txPowerAtten = AppTxPwrCmd.TxPowerAtten.Atten18dBm;
        break;
      default:
        // Values outside the nine listed steps throw here, before any frame is transmitted.
        throw new ArgumentOutOfRangeException("TxPower", "Invalid TX power. Acceptable values are: 6, 3, 0, -3, -6, -9, -12, -15, -18.");
      }
      Central.Dongle.TransmitFrame(new Frame(MessageId.APP_SET_MIXER_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_APP), new AppTxPwrCmd(txPowerLevel, txPowerAtten)));
      } else {
      // This branch does not check the range. The byte cast keeps the low 8 bits, so -3 is sent as
      // 0xFD and 6 as 0x06.
      Central.Dongle.TransmitFrame(new Frame(MessageId.APP_SET_MIXER_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_APP), new AppTxPwrCmdV2((byte)TxPower)));
      }
    }
    protected override void Cleanup() {
      Central.Dongle.FrameReceived -= DongleOnFrameReceived;
      base.Cleanup();
    }
    public override string ToString() {
      return "Set TX power";
    }
    #endregion TaskBase
  }
}
