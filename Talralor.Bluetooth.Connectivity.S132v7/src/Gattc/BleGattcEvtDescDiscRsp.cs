using System.Collections.Generic;
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Descriptor discovery response: a 16-bit count followed by that many descriptors.
    /// </summary>
    public class BleGattcEvtDescDiscRsp : BleGattcEvtStatus
    {
        public List<BleGattcDesc> Descriptors { get; private set; }

        public BleGattcEvtDescDiscRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            var count = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Descriptors = new List<BleGattcDesc>(count);
            for (var i = 0; i < count; i++)
            {
                Descriptors.Add(new BleGattcDesc(data, ref offset));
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
            // The descriptor list is left out of the log text when empty.
            if (Descriptors.Count > 0)
            {
                var sb2 = new StringBuilder();
                for (var i = 0; i < Descriptors.Count; i++)
                {
                    if (i != 0)
                        sb2.Append(" / ");
                    sb2.Append(Descriptors[i]);
                }
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.AppendFormat("Descriptors:{0}", sb2.ToString());
            }
            return sb.ToString();
        }
    }
}
