/*
 * Decodes a server write event in a fixed order: attribute handle, UUID, operation byte,
 * authorization flag byte, write offset, data length and that many data bytes, with the 16-bit
 * fields little-endian. The authorization request decoder also runs this decoder on its rebuilt
 * buffer. GetEventInfo logs every field except the UUID and the authorization flag.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public class BleGattsEvtWrite : BleGattsEvt
    {
        public ushort AttributeHandle { get; private set; }
        public BleUuid Uuid { get; private set; }
        public BleGattsOp Operation { get; private set; }
        public bool AuthRequired { get; private set; }
        public ushort Offset { get; private set; }
        public ushort Length { get; private set; }
        public byte[] Data { get; private set; }

        public BleGattsEvtWrite(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            AttributeHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Uuid = new BleUuid(data, ref offset);
            Operation = (BleGattsOp)data[offset++];
            // Only bit 0 counts; for example 0x01 and 0x03 give true, while 0x00 and 0x02 give
            // false.
            AuthRequired = (data[offset++] & 0x01) != 0;
            Offset = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Length = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            // Data gets exactly Length bytes; a Length of zero gives an empty array, and a buffer
            // shorter than Length makes Array.Copy throw.
            Data = new byte[Length];
            System.Array.Copy(data, offset, Data, 0, Length);
            offset += Length;
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Attribute Handle:{0}", AttributeHandle);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Operation:{0}", Operation);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Offset:{0}", Offset);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Length:{0}", Length);
            if (sb.Length > 0)
                sb.Append(", ");
            sb.AppendFormat("Data:{0}", BinaryString.ToString(Data));
            return sb.ToString();
        }
    }
}
