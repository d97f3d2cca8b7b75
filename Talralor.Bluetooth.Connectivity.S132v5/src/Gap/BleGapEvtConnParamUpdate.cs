using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that a connection parameter update has occurred.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtConnParamUpdate : BleGapEvt
  {
    /// <summary>
    /// Connection parameters.
    /// Use this structure to set new preferred connection parameters for the peer.
    /// </summary>
    public BleGapConnParams ConnectionParameter
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtConnParamUpdate"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtConnParamUpdate(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // Payload follows the base header; the base constructor advances offset past the fields it
      // reads, so this read starts right after them.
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
      // The handle is always appended first, so the length check below is always true and the
      // separator always written.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      // Relies on the ToString of the parameter type for its text; without an override this prints
      // only the type name.
      info.AppendFormat("Connection Parameter:{0}", ConnectionParameter);

      return info.ToString();
    }
  }
}
