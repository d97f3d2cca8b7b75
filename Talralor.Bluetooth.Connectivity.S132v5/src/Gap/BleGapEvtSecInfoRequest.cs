using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that peer security information is requested to proceed with pairing.
  /// </summary>
  /// <remarks>
  /// This event occurs during the authentication procedure when the security manager part of the stack
  /// does not know about the peer yet and needs information on what keys have to be distributed.
  /// </remarks>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtSecInfoRequest : BleGapEvt
  {
    /// <summary>
    /// Peer Identification. (If available, otherwise it will be the local device's address)
    /// </summary>
    public BleGapAddress PeerAddress
    {
      get;
      private set;
    }

    /// <summary>
    /// Feedback from a previous call to Talralor.ProtocolAdapter.GenericAccess.MasterIdRequest or NULL.
    /// </summary>
    public BleGapMasterId MasterId
    {
      get;
      private set;
    }

    /// <summary>
    /// If 1, then Encryption Information is required.
    /// </summary>
    public bool EncInfo
    {
      get;
      set;
    }

    /// <summary>
    /// If 1, then Identity Information is required.
    /// </summary>
    public bool IdInfo
    {
      get;
      set;
    }

    /// <summary>
    /// If 1, then Signing Information is required.
    /// </summary>
    public bool SignInfo
    {
      get;
      set;
    }

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtSecInfoRequest" /> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtSecInfoRequest(BleEventId eventId, byte[] data, int offset)
      : base(eventId, data, ref offset)
    {
      // The order is address, then master id of 10 bytes, then one flag byte; each constructor
      // advances the shared offset.
      PeerAddress = new BleGapAddress(data, ref offset);

      MasterId = new BleGapMasterId(data, ref offset);

      // Copy EncInfo, IdInfo and SignInfo bits
      EncInfo = (data[offset] & 0x01) != 0;
      IdInfo = (data[offset] & 0x02) != 0;
      SignInfo = (data[offset] & 0x04) != 0;
    }
    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is written first, so every following separator check is true.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      // The master id is parsed but left out of the summary.
      info.AppendFormat("Peer:{0}", PeerAddress);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Encryption Information:{0}", EncInfo);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Identity Information:{0}", IdInfo);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      info.AppendFormat("Sign Information:{0}", SignInfo);

      return info.ToString();
    }
  }
}
