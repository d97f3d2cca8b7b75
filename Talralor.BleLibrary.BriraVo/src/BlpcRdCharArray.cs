/*
 * Wraps a fixed 24-byte array. One constructor keeps an array the caller passes in, the other
 * copies 24 bytes out of a buffer and moves the offset past them, and Encode always writes exactly
 * 24 bytes.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcRdCharArray : IEncodable
    {
        public static readonly int ArrayLength = 24;
        byte[] arrayInst;
        public static int Alignment {get{ return 1;}}
        public byte[] ArrayInst { get { return arrayInst; } private set { arrayInst = value; } }
        /// <summary>
        /// The array is kept by reference with no length check; only Encode enforces the limit.
        /// </summary>
        public BlpcRdCharArray(byte[] data)
        {
            ArrayInst = data;
        }
        public BlpcRdCharArray(byte[] data,ref int offset)
        {
            offset = ((offset + (1) - 1) / (1)) * (1);
            // If fewer than 24 bytes remain after offset, this throws before anything is copied,
            // and offset keeps its value.
            if(data.Length - offset < ArrayLength)
                throw new ArgumentOutOfRangeException();
            ArrayInst = new byte[ArrayLength];
            Array.Copy(data,offset,ArrayInst,0,ArrayLength);
            offset += ArrayLength;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // A longer array throws, and a shorter one is padded with zeros below. For example, 20
            // bytes are written followed by 4 zero bytes.
            if (ArrayInst.Length > ArrayLength)
                throw new ArgumentOutOfRangeException();
            block.Add(ArrayInst);
            for (int i = ArrayInst.Length; i < ArrayLength; i++)
                block.Add((byte)0);
            return block;
        }
    }
}
