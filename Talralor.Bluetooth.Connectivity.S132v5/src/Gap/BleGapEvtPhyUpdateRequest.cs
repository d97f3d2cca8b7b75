using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that a PHY update request has
  /// been received from the peer.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtPhyUpdateRequest : BleGapEvt
  {
    /// <summary>
    /// Gets the peer preferred phys.
    /// </summary>
    /// <value>
    /// The peer preferred phys.
    /// </value>
    public BleGapPhys PeerPreferredPhys
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtPhyUpdateRequest"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtPhyUpdateRequest(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // The preferred PHYs block is parsed as a unit and advances offset past itself.
      PeerPreferredPhys = new BleGapPhys(data, ref offset);
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is written first, so the separator always follows.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Preferred Phys:{0}", PeerPreferredPhys);

      return info.ToString();
    }
  }
}
