using System;
using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event raised when a connection has terminated.
  /// This event is also raised for the peripheral in the case of failure to create a link.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtDisconnected : BleGapEvt
  {
    /// <summary>
    /// Specifies the reason for why the connection was terminated.
    /// </summary>
    public HciErrorCode Reason
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtDisconnected"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtDisconnected(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // Reason Type
      Reason = (HciErrorCode)data[offset++];
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is appended first, so a separator always precedes the reason.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Reason:{0}", Reason);

      return info.ToString();
    }
  }
}
