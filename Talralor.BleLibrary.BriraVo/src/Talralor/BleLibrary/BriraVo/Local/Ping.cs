/*
 * Checks the link to the dongle with an echo: Start sends the caller's bytes in an APP_PING_REQ
 * frame, and the handler compares them with the payload of the APP_PING_RESP. Cleanup removes the
 * frame subscription.
 */
using System;
using System.Linq;
using System.Threading;
using Talralor.BleLibrary.BriraVo.Driver;
using Talralor.BleLibrary.Utility;
using Talralor.DotNETLibrary.Log;

namespace Talralor.BleLibrary.BriraVo.Local {
  sealed class Ping: TaskBase {
    #region Properties
    private ILog Log {get {return Central.Log;}}
    private Central Central {get; set;}
    public byte[] Parameter {get; private set;}
    #endregion Properties
    #region Constructors
    internal Ping(Central central, byte[] parameter) {
      Central = central;
      Parameter = parameter;
    }
    #endregion Constructors
    #region Private methods
    private void DongleOnFrameReceived(object sender, FrameReceivedEventArgs e) {
      if(e.Frame.Id == MessageId.APP_PING_RESP) {
        // The response must match byte for byte, in both length and content. A mismatch is logged
        // as fatal and ends the task with Fail instead of waiting for another response.
        if(Parameter.SequenceEqual(e.Frame.ParameterData)) {
          Completed(BleResult.Success);
        } else {
          Log.Fatal("Ping response content mismatch!");
          Completed(BleResult.Fail);
        }
      }
    }
    #endregion Private methods
    #region TaskBase
    protected override void Start(CancellationToken cancellationToken = default(CancellationToken)) {
      Central.Dongle.FrameReceived += DongleOnFrameReceived;
      // The payload is passed through as raw bytes, without wrapping it in a parameter object.
      Central.Dongle.TransmitFrame(new Frame(MessageId.APP_PING_REQ, new TaskId(TaskType.TASK_ID_APP), new TaskId(TaskType.TASK_ID_APP), Parameter));
    }
    protected override void Cleanup() {
      Central.Dongle.FrameReceived -= DongleOnFrameReceived;
      base.Cleanup();
    }
    public override string ToString() {
      return "Ping";
    }
    #endregion TaskBase
  }
}
