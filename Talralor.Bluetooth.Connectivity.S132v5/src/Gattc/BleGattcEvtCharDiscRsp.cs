/*
 * Decodes a characteristic discovery response: after the base status header come a little-endian
 * 16-bit count and that many characteristic records laid end to end. GetEventInfo reports the
 * connection handle, status and error handle. It appends the characteristics joined by " / " only
 * when the list is non-empty.
 */
using System.Collections.Generic;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
    public class BleGattcEvtCharDiscRsp : BleGattcEvtStatus
    {
        public List<BleGattcChar> Chars { get; private set; }

        public BleGattcEvtCharDiscRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            var count = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Chars = new List<BleGattcChar>(count);
            // Each record advances offset by its own size, so records must be read in order; a
            // count of zero leaves an empty list.
            for (var i = 0; i < count; i++)
            {
                Chars.Add(new BleGattcChar(data, ref offset));
            }
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("GATT Status:{0}", GattStatus);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Error Handle:{0}", ErrorHandle);
            if (Chars.Count > 0)
            {
                var sb2 = new StringBuilder();
                for (var i = 0; i < Chars.Count; i++)
                {
                    if (i != 0)
                        sb2.Append(" / ");
                    sb2.Append(Chars[i]);
                }
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.AppendFormat("Characteristics:{0}", sb2.ToString());
            }
            return sb.ToString();
        }
    }
}
