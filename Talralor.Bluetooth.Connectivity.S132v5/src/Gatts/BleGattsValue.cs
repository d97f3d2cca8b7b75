/*
 * Represents an attribute value that is encoded and decoded as offset, length, a presence byte
 * and, when present, the value bytes. The two value constructors build it for sending, and the
 * buffer constructor reads the same layout back. For that reason the field order in Encode and in
 * that constructor must stay aligned.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
    public class BleGattsValue : IEncodable
    {
        public ushort Length { get; set; }
        public ushort Offset { get; set; }
        public byte[] Value { get; set; }

        public BleGattsValue(byte[] value, ushort offset = 0)
        {
            if (value != null)
            {
                Length = (ushort)value.Length;
                Value = value;
            }
            else
            {
                Length = 0;
                Value = null;
            }
            Offset = offset;
        }

        /// <summary>
        /// Value is an empty non-null array, so Encode writes the requested length and presence
        /// byte 1 but appends no value bytes.
        /// </summary>
        public BleGattsValue(ushort length, ushort offset = 0)
        {
            Length = length;
            Offset = offset;
            Value = new byte[0];
        }

        public BleGattsValue(byte[] buffer, ref int offset)
        {
            Offset = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
            offset += 2;
            Length = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
            offset += 2;
            // Only a byte of exactly 1 counts as present; any other value leaves Value null and
            // consumes no value bytes.
            var isNotNullValue = buffer[offset++] == 1;
            if (isNotNullValue)
            {
                Value = new byte[Length];
                System.Array.Copy(buffer, offset, Value, 0, Length);
                offset += Length;
            }
            else
            {
                Value = null;
            }
        }

        public DataBlock Encode()
        {
            var dataBlock = new DataBlock();
            dataBlock.Add(Offset);
            dataBlock.Add(Length);
            if (Value != null)
            {
                dataBlock.Add((byte)1); //indicating that the value is not null
                dataBlock.Add(Value);
            }
            else
            {
                dataBlock.Add((byte)0); //indicating that the value is null
            }
            return dataBlock;
        }
    }
}
