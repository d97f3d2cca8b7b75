using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that the RSSI has changed.
  /// Registered using the Talralor.ProtocolAdapter.GenericAccess.RssiStart and Talralor.ProtocolAdapter.GenericAccess.RssiStop functions.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtRssiChanged : BleGapEvt
  {
    /// <summary>
      /// Received signal strength in dBm. Valid range -127...+20, corresponding to (0x81...0x14).
    /// </summary>
    public sbyte Rssi
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtRssiChanged"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtRssiChanged(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // The byte is reinterpreted as signed: 0x81 becomes -127 and 0x14 becomes +20.
      Rssi = (sbyte) data[offset++];
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is written first, so the separator is always added.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Rssi:{0}", Rssi);

      return info.ToString();
    }
  }
}
