using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event signalling that the peer has started LESC authentication.
  /// </summary>
  /// <remarks>
  /// When this event is received during LESC authentication, the application must calculate
  /// the DHKey using Talralor.ProtocolAdapter.GenericAccess.EcdhSharedSecretCompute and provide it to the stack with Talralor.ProtocolAdapter.GenericAccess.LescDhKeyReply.
  /// </remarks>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtLescDhKeyRequest : BleGapEvt
  {
    /// <summary>
    /// The peer's public key.
    /// </summary>
    public BleGapLescP256Pk PublicKeyPeer
    {
      get;
      private set;
    }

    /// <summary>
    /// To indicate whether the application is required to verify the peer's public key using OOB.
    /// </summary>
    public bool OobDataRequired
    {
      get;
      private set;
    }

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtLescDhKeyRequest" /> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtLescDhKeyRequest(BleEventId eventId, byte[] data, int offset) 
    : base(eventId, data, ref offset)
    {
      // A leading byte of 1 must come before the key; any other value rejects the whole event with
      // an exception.
      if (data[offset++] != (byte)1)
      {
        throw new Exception("Unexpected data in BleGapEvtLescDhKeyRequest");
      }
      // Consumes exactly 64 key bytes and moves offset past them, so the flag byte sits right
      // after the key.
      PublicKeyPeer = new BleGapLescP256Pk(data, ref offset);
      // Only bit 0 of the flag byte counts; higher bits are ignored.
      OobDataRequired = (data[offset] & 0x01) != 0;
    }

    #endregion
  }
}
