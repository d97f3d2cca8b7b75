/*
 * Parses a read-characteristic response from a byte buffer and advances the shared offset past
 * each field. The handle and length are read at two-byte-aligned positions, then one status byte,
 * then the value as a ByteArray aligned to ByteArray.Alignment.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class DiscRdCharRsp
    {
        /// <summary>
        /// Attribute handle
        /// </summary>
        public UInt16 Handle { get; private set; }
        /// <summary>
        /// Attribute value length
        /// </summary>
        public UInt16 Length { get; private set; }
        /// <summary>
        /// Read operation status
        /// </summary>
        public byte Status { get; private set; }
        /// <summary>
        /// Attribute value
        /// </summary>
        public ByteArray Data { get; private set; }

        public DiscRdCharRsp(byte[] data, ref int offset)
        {
            // Rounds offset up to the next multiple of two: 5 becomes (5+1)/2*2 = 6, and 4 stays
            // 4.
            offset = ((offset + ((int)2) - 1) / ((int)2) * ((int)2));
            this.Handle = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = ((offset + ((int)2) - 1) / ((int)2) * ((int)2));
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            this.Status = Utility.ReadUInt8(data, offset++);
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment);
            this.Data = new ByteArray(data, ref offset);
        }
    }
}
