using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that a PHY update procedure has occurred.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtPhyUpdate : BleGapEvt
  {
    /// <summary>
    /// Set to (#BLE_HCI_STATUS_CODE_SUCCESS) if successful, or (#BLE_HCI_LMP_TRANSACTION_COLLISION)
    /// if there is an LMP collision.
    /// </summary>
    public HciErrorCode Status
    {
      get;
      private set;
    }

    /// <summary>
    /// TX Phy.
    /// </summary>
    public BleGapPhy TxPhys
    {
      get;
      set;
    }

    /// <summary>
    /// RX Phy.
    /// </summary>
    public BleGapPhy RxPhys
    {
      get;
      set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtPhyUpdate"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtPhyUpdate(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // The field order is status, TX PHY, RX PHY, one byte each, so offset grows by 3.
      Status = (HciErrorCode)data[offset++];
      // GAP Phys Types
      TxPhys = (BleGapPhy)data[offset++];
      RxPhys = (BleGapPhy)data[offset++];
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle comes first, so both separator checks below are always true.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      // Status is parsed but not part of the printed summary; only the two PHY values appear.
      info.AppendFormat("TX Phy:{0}", TxPhys);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("RX Phy:{0}", RxPhys);

      return info.ToString();
    }
  }
}
