using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
    /// Event raised when a procedure times out. The affected connection (if any) will be dropped,
  /// with reason Talralor.ProtocolAdapter.BluetoothHci.HciErrorCode.ConnRemoteUserTerm.
  /// </summary>
  public class BleGapEvtTimeout : BleGapEvt
  {
    /// <summary>
    /// Source of the timeout event.
    /// </summary>
    public BleGapTimeoutSrc Source
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtTimeout"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtTimeout(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // A value with no enum member is kept as its number.
      Source = (BleGapTimeoutSrc)data[offset++];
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
      info.AppendFormat("Source:{0}", Source);

      return info.ToString();
    }
  }
}
