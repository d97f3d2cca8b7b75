/*
 * Wraps a byte array of any length, with no fixed size, length prefix or padding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class ByteArray : IEncodable
    {
        public static readonly int ArrayLength;
        byte[] arrayInst;
        public static int Alignment {get{ return 1;}}
        public byte[] ArrayInst { get { return arrayInst; } private set { arrayInst = value; } }
        public ByteArray(byte[] data)
        {
            ArrayInst = data;
        }
        public ByteArray(byte[] data,ref int offset)
        {
            offset = ((offset + (1) - 1) / (1)) * (1);
            // Takes every byte from offset to the end of data, so offset ends at data.Length. This
            // must therefore be the last field decoded from a buffer.
            ArrayInst = new byte[(data.Length - offset)/1];
            Array.Copy(data,offset,ArrayInst,0,ArrayInst.Length);
            offset += ArrayInst.Length;
        }
        public DataBlock Encode()
        {
            // Writes the bytes exactly as stored, with nothing added before or after them.
            return new DataBlock {ArrayInst};
        }
    }
}
