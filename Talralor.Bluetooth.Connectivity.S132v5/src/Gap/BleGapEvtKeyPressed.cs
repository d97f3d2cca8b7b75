using System;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event raised when the peer's keyboard has been pressed.
  /// </summary>
    public class BleGapEvtKeyPressed : BleGapEvt
  {
    /// <summary>
    /// Keypress Notification Type.
    /// </summary>
    public BleGapKeypressNotificationType KeypressNotification
    {
      get;
      private set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtKeyPressed" /> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtKeyPressed(BleEventId eventId, byte[] data, int offset)
      : base(eventId, data, ref offset)
    {
      // Reads one byte at the offset after the base header; the offset is not advanced because
      // nothing follows.
      KeypressNotification = (BleGapKeypressNotificationType)data[offset];
    }
  }
}
