/*
 * Holds a device name as a 16-bit length followed by a byte array, and converts it to and from a
 * little-endian byte layout where each field starts on its alignment boundary. Decoding advances
 * the caller's offset, and encoding inserts zero bytes at the same positions.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;
    using System.Linq;

    public class GapDevName : IEncodable
    {
        /// <summary>
        /// This is the largest alignment of the fields: 2 for the length and the array's own value,
        /// so the whole record ends on an even boundary.
        /// </summary>
        public static int Alignment
        {
            get
            {
                return Math.Max(Math.Max(1, 2), GapDevNameArray.Alignment);
            }
        }

        public ushort Length { get; private set; }

        public GapDevNameArray Value { get; private set; }

        public GapDevName(ushort length, GapDevNameArray value)
        {
            this.Length = length;
            this.Value = value;
        }
        
        public GapDevName(byte[] data, ref int offset)
        {
            // Rounds the offset up to an even value before the length is read, so 5 becomes 6 and
            // 6 stays 6.
            offset = ((offset + 1) / 2) * 2;
            this.Length = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;

            offset = ((offset + GapDevNameArray.Alignment - 1) / GapDevNameArray.Alignment) * GapDevNameArray.Alignment;
            this.Value = new GapDevNameArray(data, ref offset);
        }
        
        public DataBlock Encode()
        {
            DataBlock res = new DataBlock();

            while (res.Count % 2 != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.Length);

            while (res.Count % GapDevNameArray.Alignment != 0)
            {
                res.Add((byte)0);
            }

            res.Add(this.Value.Encode());

            // Trailing zero bytes make the total a multiple of Alignment.
            while (res.Count % Alignment != 0)
            {
                res.Add((byte)0);
            }

            return res;
        }
    }
}
