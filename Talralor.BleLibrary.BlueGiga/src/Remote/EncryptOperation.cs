/*
 * Starts encryption on a connected peripheral's link and reports the outcome through Completed.
 * Start attaches handlers for the encrypt-start response, connection status and disconnect events,
 * queues the command and blocks up to 500 ms for the response; a failed or missing response
 * completes the task at once. After a successful response, StatusReceived completes with Success
 * once the status flags carry bit 0x02, or Disconnected completes with Disconnected. The status
 * and disconnect handlers stay attached until Cleanup.
 */
using System;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.SM;
using Talralor.BleLibrary.BlueGiga.Local;
using System.Threading;

namespace Talralor.BleLibrary.BlueGiga.Remote
{
  internal sealed class EncryptOperation : GattTaskBase
  {
    public Bond Bond { get; private set; }

    /// <summary>
    /// Stays 255 from Start until an encrypted status event copies the bonding value from that
    /// event.
    /// </summary>
    public byte BondHandle { get; private set; }

    /// <summary>
    /// Connection handle captured at Start; it filters status and disconnect events and appears in
    /// the log.
    /// </summary>
    private byte mConnection;

    /// <summary>
    /// Raw non-zero code from the encrypt-start response, shown as four hex digits in the failure
    /// log, e.g. 0x0301 gives " (0x0301)".
    /// </summary>
    private ushort? mRegisteredResult;

    internal EncryptOperation(Central central, Peripheral peripheral, Bond bond) : base(central, peripheral)
    {
      Bond = bond;
    }

    protected override void Start(CancellationToken cancel = default(CancellationToken))
    {
      BondHandle = 255;
      mRegisteredResult = null;
      BleResult registeredResult = BleResult.GeneralError;
      AutoResetEvent responseWaitHandle = new AutoResetEvent(false);
      // Ensure connected
      if (!Peripheral.IsConnected) { Completed(BleResult.NotConnected, null); return; }
      mConnection = Peripheral.ConnectionHandle;
      EncryptStartResponseHandler encryptStartCommandResponse = delegate (object s, PasskeyResponse e)
      {
        // Responses for other connections are ignored and the wait continues.
        if (e.Handle != Peripheral.ConnectionHandle) { return; }
        registeredResult = Central.ToBleResult(e.Result);
        if (e.Result != 0)
        {
          mRegisteredResult = e.Result;
        }
        responseWaitHandle.Set();
      };
      try
      {
        // Handlers are attached before the command is queued, so a reply arriving right after
        // EnqueuePacket is not missed.
        CentralManager.BGAPIHostInternal.EncryptStartResponse += encryptStartCommandResponse;
        CentralManager.BGAPIHostInternal.ConnectionStatusChanged += StatusReceived;
        CentralManager.BGAPIHostInternal.Disconnected += Disconnected;

        // Send encrypt start command
        byte[] command = CentralManager.BGAPIHostInternal.BuildEncryptStartCommand(Peripheral.ConnectionHandle, 1);
        CentralManager.EnqueuePacket(command, true);
        if (!responseWaitHandle.WaitOne(500))
        {
          registeredResult = BleResult.Timeout;
        }
        // On success Start returns without completing; StatusReceived or Disconnected finishes the
        // task later.
        if (registeredResult != BleResult.Success)
        {
          Completed(registeredResult, null);
        }
      }
      finally
      {
        CentralManager.BGAPIHostInternal.EncryptStartResponse -= encryptStartCommandResponse;
      }
    }

    protected override void OnCompleted(BleResult registeredResult)
    {
      if (registeredResult == BleResult.Success)
      {
        CentralManager.Log.Info(string.Format("Encrypted (Connection:0x{0:X2})", mConnection));
      }
      else
      {
        CentralManager.Log.Error
        (
          string.Format
          (
            "Encrypt failed (Connection:0x{0:X2} Result:{1}{2}",
            mConnection, registeredResult, mRegisteredResult != null ?
            string.Format(" (0x{0:X4})", mRegisteredResult.Value) :
            ""
          )
        );
      }
    }

    protected override void Cleanup()
    {
      CentralManager.BGAPIHostInternal.ConnectionStatusChanged -= StatusReceived;
      CentralManager.BGAPIHostInternal.Disconnected -= Disconnected;
      base.Cleanup();
    }

    public override string ToString()
    {
      return "Encrypt (Address:" + Peripheral.Address.ToExtendedString() + ")";
    }

    private void StatusReceived(object sender, ConnectionEstablishedEvent args)
    {
      // Ensure correct connection
      if (args.Handle != mConnection) { return; }
      // Completion runs as dispatcher work rather than on the thread that raised the event.
      CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate
      {
        // Encrypted
        if (IsFlagSet(args.Flags, 0x02))
        {
          BondHandle = args.Bonding;
          Completed(BleResult.Success, null);
        }
      }, null);
    }

    private void Disconnected(object sender, ConnectionUpdateEvent args)
    {
      // Active abort on premature disconnection.
      CentralManager.BGAPIDispatcher.QueueUserWorkItem(delegate
      {
        // A handle of 255 makes any disconnect end the task; otherwise only the captured
        // connection counts.
        if (mConnection != 255 && args.Connection != mConnection) { return; }
        Completed(BleResult.Disconnected, null);
      }, null);
    }

    private bool IsFlagSet(byte flags, byte flag)
    {
      // True only when every bit of flag is set, e.g. flags 0x03 with flag 0x02 gives 0x02 ==
      // 0x02.
      return (flags & flag) == flag;
    }
  }
}
