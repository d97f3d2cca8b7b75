using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that the security for the connection has been changed.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtConnSecUpdate : BleGapEvt
  {
    /// <summary>
    /// Security settings.
    /// </summary>
    public BleGapConnSec ConnectionSecurity
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtConnSecUpdate"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtConnSecUpdate(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // The security block starts right where the base header ends, since base consumed its bytes
      // through the shared offset.
      ConnectionSecurity = new BleGapConnSec(data, ref offset);
    }

    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // A non-empty builder always follows this call, so the separator check never skips.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Connection Security:{0}", ConnectionSecurity);

      return info.ToString();
    }
  }
}
