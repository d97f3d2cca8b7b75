/*
 * Wraps a fixed five-byte array. One constructor keeps an array the caller passes in without
 * checking it, the other copies exactly five bytes from a buffer and moves the offset past them,
 * and Encode always writes exactly five bytes.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class Byte5Array : IEncodable
    {
        public static readonly int ArrayLength = 5;
        byte[] arrayInst;
        public static int Alignment {get{ return 1;}}
        public byte[] ArrayInst { get { return arrayInst; } private set { arrayInst = value; } }
        public Byte5Array(byte[] data)
        {
            ArrayInst = data;
        }
        public Byte5Array(byte[] data,ref int offset)
        {
            offset = ((offset + (1) - 1) / (1)) * (1);
            // If fewer than five bytes remain after offset, this throws
            // ArgumentOutOfRangeException and offset keeps its value.
            if(data.Length - offset < ArrayLength)
                throw new ArgumentOutOfRangeException();
            ArrayInst = new byte[ArrayLength];
            Array.Copy(data,offset,ArrayInst,0,ArrayLength);
            offset += ArrayLength;
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // A longer array throws, and a shorter one is padded with zeros. For example, three
            // bytes are written followed by two zero bytes.
            if (ArrayInst.Length > ArrayLength)
                throw new ArgumentOutOfRangeException();
            block.Add(ArrayInst);
            for (int i = ArrayInst.Length; i < ArrayLength; i++)
                block.Add((byte)0);
            return block;
        }
    }
}
