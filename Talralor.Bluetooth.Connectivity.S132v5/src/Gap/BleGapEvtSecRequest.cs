using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that the peer is requesting security.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtSecRequest : BleGapEvt
  {
    /// <summary>
    /// Peer Bond bit.
    /// </summary>
    public bool Bond
    {
      get;
      set;
    }

    /// <summary>
    /// Man-in-the-middle bit.
    /// </summary>
    public bool Mitm
    {
      get;
      set;
    }

    /// <summary>
    /// LE Secure Connections bit.
    /// </summary>
    public bool Lesc
    {
      get;
      set;
    }

    /// <summary>
    /// Keypress bit.
    /// </summary>
    public bool Keypress
    {
      get;
      set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtSecRequest"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtSecRequest(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // One byte carries four flags in bits 0 to 3; higher bits are ignored. For example 0x0B
      // gives bond, mitm and keypress set and lesc clear.
      Bond = (data[offset] & 0x01) != 0;
      Mitm = (data[offset] & 0x02) != 0;
      Lesc = (data[offset] & 0x04) != 0;
      Keypress = (data[offset] & 0x08) != 0;
      // Advances past the flag byte, although the local offset is not used after this.
      offset++;
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is written first, so all the separators below are written.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Bond:{0}", Bond);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Mitm:{0}", Mitm);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Lesc:{0}", Lesc);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Keypress:{0}", Keypress);

      return info.ToString();
    }
  }
}
