using System.Text;
using Talralor.Bluetooth.Core.Hci;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
  /// <summary>
  /// Event indicating that a data length update procedure has occurred.
  /// </summary>
  /// <seealso cref="Talralor.ProtocolAdapter.GenericAccess"/>
  public class BleGapEvtDataLengthUpdate : BleGapEvt
  {
    /// <summary>
    /// The effective data length parameters.
    /// </summary>
    public BleGapDataLengthParams EffectiveParams
    {
      get;
      private set;
    }
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="BleGapEvtDataLengthUpdate"/> class.
    /// </summary>
    /// <param name="eventId">The event id.</param>
    /// <param name="data">Encoded base event data.</param>
    /// <param name="offset">The offset.</param>
    public BleGapEvtDataLengthUpdate(BleEventId eventId, byte[] data, int offset)
    : base(eventId, data, ref offset)
    {
      // The data length block is read from the offset the base constructor left past the header.
      EffectiveParams = new BleGapDataLengthParams(data, ref offset);
    }

    #endregion

    /// <summary>
    /// Gets the parameter information.
    /// </summary>
    /// <returns>Serialized parameter information.</returns>
    protected override string GetEventInfo()
    {
      StringBuilder info = new StringBuilder();
      // The handle is appended first, so the following separator is always written.
      info.AppendFormat("Connection Handle:{0}", ConnectionHandle);
      if (info.Length > 0)
      {
        info.Append(", ");
      }
      // The printed text depends on the ToString of the data length parameter type.
      info.AppendFormat("Data Length Parameter:{0}", EffectiveParams);

      return info.ToString();
    }
  }
}
