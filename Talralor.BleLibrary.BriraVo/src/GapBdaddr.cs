/*
 * Holds a peer device address and its address type, and converts them to and from the wire format.
 * The parsing constructor aligns the offset for the address, reads it, then reads one type byte.
 * Encode writes the same two fields in that order and pads the end to the structure alignment.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// LE peer device BD address structure
    /// </summary>
    public class GapBdaddr : IEncodable
    {
        public BdAddr Addr { get; private set; }
        public byte AddrType { get; private set; }

        public GapBdaddr(BdAddr addr, byte addrType)
        {
            this.Addr = addr;
            this.AddrType = addrType;
        }

        public GapBdaddr(byte[] data, ref int offset)
        {
            offset = (offset + BdAddr.Alignment - 1) / BdAddr.Alignment * BdAddr.Alignment;
            this.Addr = new BdAddr(data, ref offset);
            this.AddrType = Utility.ReadUInt8(data, offset++);
        }

        public static int Alignment
        {
            // The structure alignment is the largest member alignment and is at least 1; if
            // BdAddr.Alignment were 4, this would be 4.
            get { return Math.Max(Math.Max(1, (int)(BdAddr.Alignment)), 1); }
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();

            while (data.Count % BdAddr.Alignment != 0) {
                data.Add((byte)0);
            }
            data.Add(this.Addr.Encode());
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.AddrType);
            while (data.Count % Alignment != 0) {
                data.Add((byte)0);
            }
            return data;
        }
    }
}
