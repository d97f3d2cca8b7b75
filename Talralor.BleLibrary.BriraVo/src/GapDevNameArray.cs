/*
 * Wraps a raw byte array. Decoding takes every byte from the offset to the end of the buffer, and
 * encoding emits the bytes unchanged.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    using System;

    public class GapDevNameArray : IEncodable
    {
        public static readonly int ArrayLength;

        public static int Alignment
        {
            get
            {
                return 1;
            }
        }

        public byte[] ArrayInst { get; private set; }

        public GapDevNameArray(byte[] data)
        {
            this.ArrayInst = data;
        }
        
        public GapDevNameArray(byte[] data, ref int offset)
        {
            offset = (offset + 1 - 1) / 1;
            // The size comes from the remaining buffer, not from a length field, so a 20-byte
            // buffer at offset 6 yields 14 bytes.
            this.ArrayInst = new byte[(data.Length - offset) / 1];
            Array.Copy(data, offset, this.ArrayInst, 0, this.ArrayInst.Length);
            offset = offset + data.Length;
        }
        
        public DataBlock Encode()
        {
            return new DataBlock
                       {
                           this.ArrayInst
                       };
        }
    }
}
