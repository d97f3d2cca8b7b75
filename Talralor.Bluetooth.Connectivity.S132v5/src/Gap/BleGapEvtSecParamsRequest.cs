using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
    /// Peer is requesting different capabilities. Respond with Talralor.ProtocolAdapter.GenericAccess.SecParamsReply.
  /// Unanswered requests are time limited.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtSecParamsRequest : BleGapEvt
  {
    /// <summary>
    /// Peer's parameters.
    /// </summary>
    public BleGapSecParams PeerParameter
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtSecParamsRequest"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtSecParamsRequest(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // The whole payload after the base header is one security parameter block.
      PeerParameter = new BleGapSecParams(data, ref offset);
    }
    #endregion
  }
}
