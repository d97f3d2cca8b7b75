/*
 * Decodes a missing system-attributes event whose single extra byte is stored as Hint; the log
 * line from GetEventInfo shows only the connection handle.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public class BleGattsEvtSysAttrMissing : BleGattsEvt
    {
        public byte Hint { get; private set; }

        public BleGattsEvtSysAttrMissing(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            Hint = data[offset++];
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            return sb.ToString();
        }
    }
}
