using System;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event signalling that the stack requires a passkey to be displayed.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtPasskeyDisplay : BleGapEvt
  {
    /// <summary>
    /// 6-digit passkey in ASCII ('0'-'9' digits only). Always contains 6 digits, including leading zeros.
    /// </summary>
    public byte[] Passkey
    {
      get;
      private set;
    }

    /// <summary>
    /// If 1, requires the application to report if the user confirmed that the passkeys match with
    /// #BleGapAuthenticateKeypress_t.keypress_notif = #BLE_GAP_KP_NOT_TYPE_PASSKEY_ENTRY_COMPLETED
    /// or #BLE_GAP_KP_NOT_TYPE_PASSKEY_ENTRY_FAILED.
    /// Negative replies are terminated by the stack.
    /// </summary>
    public bool MatchRequest
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtPasskeyDisplay"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtPasskeyDisplay(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // Copy and convert passkey
      Passkey = new byte[6];
      // Exactly 6 bytes are copied; a buffer with fewer than 6 bytes after the offset throws.
      Array.Copy(data, offset, Passkey, 0, 6);
      offset = offset + 6;

      // Only bit 0 is taken, from the byte right after the 6 passkey bytes.
      MatchRequest = (data[offset] & 0x01) != 0;
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // Passkey bytes are read as ASCII, so 6 digit bytes print as a 6-character string with
      // leading zeros kept.
      info.AppendFormat("Passkey:{0}", Encoding.ASCII.GetString(Passkey));
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("MatchRequest:{0}", MatchRequest);

      return info.ToString();
    }
  }
}
