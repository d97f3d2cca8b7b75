using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that a data length update request has
  /// been received from the peer.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtDataLengthUpdateRequest : BleGapEvt
  {
    /// <summary>
    /// Params from peer's request.
    /// </summary>
    public BleGapDataLengthParams PeerParams
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtDataLengthUpdateRequest"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtDataLengthUpdateRequest(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // Peer parameters use the same block layout as the effective parameters in the update event.
      PeerParams = new BleGapDataLengthParams(data, ref offset);
    }

    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // Starting with the handle makes the separator check always true.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      // The same label as the update event is used, so log lines of the two events differ only in
      // the event name.
      info.AppendFormat("Data Length Parameter:{0}", PeerParams);

      return info.ToString();
    }
  }
}
