using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that a connection parameter update request has
  /// been received from the peer.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtConnParamUpdateRequest : BleGapEvt
  {
    /// <summary>
    /// Gap connection parameters.
    /// </summary>
    public BleGapConnParams ConnectionParameter
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtConnParamUpdateRequest"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtConnParamUpdateRequest(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // Same layout as the parameter update event: base header, then one encoded parameter block
      // read from the advanced offset.
      ConnectionParameter = new BleGapConnParams(data, ref offset);
    }

    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is always written first, so the separator below is always added.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      // The text comes from the ToString of the parameter type.
      info.AppendFormat("Connection Parameter:{0}", ConnectionParameter);

      return info.ToString();
    }
  }
}
