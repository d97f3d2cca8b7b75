using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  #region BLE_GAP_EVT_SCAN_REQ_REPORT
  /// <summary>
  /// Event indicating that a SCAN_REQ is received during an active scan.
  /// Registered using the Talralor.ProtocolAdapter.GenericAccess.ScanReqReportEnable() procedure.
  /// </summary>
  public class BleGapEvtScanReqReport : BleGapEvt
  {
    /// <summary>
      /// Received signal strength in dBm. Valid range -127...+20, corresponding to (0x81...0x14).
      /// This event will not be suppressed if the RSSI value is out of range.
    /// </summary>
    public sbyte Rssi
    {
      get;
      private set;
    }
    /// <summary>
    /// Peer Bluetooth address.
    /// </summary>
    public BleGapAddress PeerAddress
    {
      get;
      private set;
    }

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtScanReqReport" /> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtScanReqReport(BleEventId eventId, byte[] data, int offset)
      : base(eventId, data, ref offset)
    {
      // Unlike RSSI changed, the address comes before the RSSI byte, so the RSSI offset depends on
      // the address's encoded length.
      PeerAddress = new BleGapAddress(data, ref offset);
      // Signed cast: 0xC4 reads as -60 dBm.
      Rssi = (sbyte)data[offset++];
    }
    #endregion
  }
  #endregion
}
