using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Structure containing a storing array data
    /// Each field data element is defined according
    /// the Bluetooth Core Specification v4.0
    /// @see ADV_NON_DISC or SCAN_RSP data
    /// </summary>
    public class ScanRspDataArray : IEncodable
    {
        /// <summary>
        /// Fixed length of the data field; blocks are always padded or copied to exactly 31 bytes.
        /// </summary>
        public static readonly int ArrayLength = 31;

        public static int Alignment
        {
            get { return sizeof(byte); }
        }

        /// <summary>
        /// Array element value - see bd_addr_t
        /// </summary>
        public byte[] ArrayInst { get; private set; }

        /// <summary>
        /// Keeps the caller's array as it is; Encode rejects it if it is longer than 31 bytes.
        /// </summary>
        public ScanRspDataArray(byte[] data)
        {
            ArrayInst = data;
        }

        /// <summary>
        /// Copies exactly 31 bytes from the offset and throws if fewer remain, then moves the
        /// offset past them.
        /// </summary>
        public ScanRspDataArray(byte[] data, ref int offset)
        {
            offset = (offset + sizeof(byte) - 1) / sizeof(byte) * sizeof(byte);
            if (data.Length - offset < ArrayLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            ArrayInst = new byte[ArrayLength];
            Array.Copy(data, offset, ArrayInst, 0, ArrayLength);
            offset += ArrayLength;
        }

        /// <summary>
        /// A shorter array is padded with zeros, so a 10-byte array becomes 10 data bytes followed
        /// by 21 zeros.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            if (ArrayInst.Length > ArrayLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            block.Add(ArrayInst);
            for (int i = ArrayInst.Length; i < ArrayLength; ++i)
            {
                block.Add((byte)0);
            }
            return block;
        }

    }
}
