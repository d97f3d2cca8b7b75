/*
 * Brings the dongle into the BLE central role by sending it a single device-configuration command
 * and finishing when the dongle reports that operation complete. Start subscribes to incoming
 * frames and then transmits the command, DongleOnFrameReceived watches for the matching completion
 * event, and Cleanup removes the subscription. The configuration combines a fresh random security
 * key with values from BleConfiguration for pairing mode, data length and ATT MTU.
 */
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.BriraVo.Driver.Ceva;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Talralor.BleLibrary.BriraVo.Local {
  sealed class ConfigureDongle: TaskBase {
    #region Properties
    private ILog Log {get {return Central.Log;}}
    private Central Central {get; set;}
    #endregion Properties

    #region Constructors
    internal ConfigureDongle(Central central) {
      Central = central;
    }
    #endregion Constructors

    #region Private methods
    /// <summary>
    /// Only a GAPM completion event for GAPM_SET_DEV_CONFIG ends the task, and it ends with
    /// Success. Completion events for other GAPM operations are ignored. A completion frame whose
    /// parameter object is not a GapmCmpEvt throws instead.
    /// </summary>
    private void DongleOnFrameReceived(object sender, FrameReceivedEventArgs e) {
      if(e.Frame.Id == MessageId.GAPM_CMP_EVT) {
        var inst = e.Frame.ParameterObject as GapmCmpEvt;
        if(inst == null) {
          throw new System.Exception(string.Format("Unexpected object type for message {0}", e.Frame.Id));
        }
        if(inst.Operation == GapmOperationFlags.GAPM_SET_DEV_CONFIG) {
          Completed(BleResult.Success);
        }
      }
    }
    #endregion Private methods
    #region TaskBase
    protected override void Start(CancellationToken cancellationToken = default(CancellationToken)) {
      // The handler is attached before the command is transmitted, so a completion event that
      // arrives quickly is not lost.
      Central.Dongle.FrameReceived += DongleOnFrameReceived;

      // A new 16-byte key is drawn from the cryptographic random generator on every Start, so each
      // configuration run gets a different key.
      var key = new byte[16];
      using(var instrandom = RandomNumberGenerator.Create()) {
        instrandom.GetBytes(key);
      }

      // Legacy pairing is always enabled, and Secure Connections is added only when
      // BleConfiguration.SupportLesc is set. The second length argument is 8 × (14 +
      // SuggestedMaxTxOctets); for example, 251 octets gives 8 × 265 = 2120.
      Central.Dongle.TransmitFrame(new Frame(MessageId.GAPM_CMD, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_GAPM), new GapmSetDevConfigCmd(GapmOperationFlags.GAPM_SET_DEV_CONFIG, GapRole.GAP_ROLE_CENTRAL, 15000, new BdAddr(new byte[6]), new GapSecKey(key), GapmAddrType.GAPM_CFG_ADDR_PUBLIC, (BleConfiguration.SupportLesc ? GapmPairingMode.GAPM_PAIRING_LEGACY | GapmPairingMode.GAPM_PAIRING_SEC_CON : GapmPairingMode.GAPM_PAIRING_LEGACY), 0, 0, new GapmAttCfgFlag(GapmWriteAttPerm.GAPM_WRITE_DISABLE, GapmWriteAttPerm.GAPM_WRITE_DISABLE, false, true, false), BleConfiguration.SuggestedMaxTxOctets, (ushort)(8 * (14 + BleConfiguration.SuggestedMaxTxOctets)), BleConfiguration.MaxAttMtu, BleConfiguration.MaxAttMtu, 0, new GapmAudioCfgFlag(true), GapRate.GAP_RATE_ANY, GapRate.GAP_RATE_ANY)));
    }
    /// <summary>
    /// This task must not run at the same time as InitializeCommunication. It may run in parallel
    /// with any other task type.
    /// </summary>
    public override bool IsParallelExecutionProhibited(ITask otherTask) {
      if(otherTask.GetType() == typeof(InitializeCommunication)) {
        return true;
      }
      return false;
    }
    protected override void Cleanup() {
      Central.Dongle.FrameReceived -= DongleOnFrameReceived;
      base.Cleanup();
    }
    public override string ToString() {
      return "Configure dongle";
    }
    #endregion TaskBase
  }
}
