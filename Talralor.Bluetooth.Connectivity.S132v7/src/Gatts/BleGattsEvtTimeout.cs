using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
    /// <summary>
    /// Server timeout event; one byte after the header gives the timeout source.
    /// </summary>
    public class BleGattsEvtTimeout : BleGattsEvt
    {
        public Gatt.BleGattTimeoutSrc Source { get; private set; }

        public BleGattsEvtTimeout(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            // The byte is cast to the enum unchecked, so an unknown value keeps its raw number.
            Source = (Gatt.BleGattTimeoutSrc)data[offset++];
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Source:{0}", Source);
            return sb.ToString();
        }
    }
}
