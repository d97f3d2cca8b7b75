/*
 * Wraps a fixed four-byte array. It reads the array from a buffer at the caller's offset and
 * encodes it back zero-padded to four bytes.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcNc : IEncodable
    {
        public static int Alignment => 1;
        public static readonly int ArrayLength = 4;
        public byte[] ArrayInst { get; private set; }


        public GapcNc(byte[] data)
        {
            ArrayInst = data;
        }


        public GapcNc(byte[] data, ref int offset)
        {
            // Alignment is 1, so this leaves the offset unchanged.
            offset = (offset + 1 - 1) / 1;
            // Fewer than four bytes left throws rather than copying a short array.
            if (data.Length - offset < ArrayLength) throw new ArgumentOutOfRangeException();
            ArrayInst = new byte[ArrayLength];
            Array.Copy(data, offset, ArrayInst, 0, ArrayLength);
            offset = offset + ArrayLength;
        }
        

        public DataBlock Encode()
        {
            var b = new DataBlock();
            if (ArrayInst.Length > ArrayLength) throw new ArgumentOutOfRangeException();
            b.Add(ArrayInst);
            // A shorter array is zero-filled to four bytes; two bytes gain two zeros.
            for (int i = ArrayInst.Length; i < ArrayLength; i++)
                b.Add((byte)0);
            return b;
        }
    }
}
