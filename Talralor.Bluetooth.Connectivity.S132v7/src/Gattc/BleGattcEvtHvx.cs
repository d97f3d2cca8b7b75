using System;
using System.Text;
using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Notification or indication received, decoded as handle, type, a 16-bit length, then the
    /// data.
    /// </summary>
    public class BleGattcEvtHvx : BleGattcEvtStatus
    {
        public UInt16 Handle { get; private set; }
        public BleGattHvx Type { get; private set; }
        public byte[] Data { get; private set; }

        public BleGattcEvtHvx(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Type = (BleGattHvx)data[offset++];
            var length = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // A length of 0 gives an empty array; a length larger than the bytes left makes
            // Array.Copy throw.
            Data = new byte[length];
            Array.Copy(data, offset, Data, 0, length);
            offset += length;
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
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Attribute Handle:{0}", Handle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Type:{0}", Type);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Data:{0}", BinaryString.ToString(Data));

            return sb.ToString();
        }
    }
}
