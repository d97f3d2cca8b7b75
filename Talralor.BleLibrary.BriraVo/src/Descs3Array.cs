/*
 * Holds a fixed table of 3 unsigned 16-bit values and converts it to and from bytes, with the
 * table starting on an even offset. Encoding fills a shorter array with zeros up to ArrayLength
 * and rejects a longer one.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class Descs3Array : IEncodable
    {
        public static readonly int ArrayLength = 3;
        public static int Alignment => 2;
        public UInt16[] ArrayInst { get; private set; }

        public Descs3Array(UInt16[] data)
        {
            ArrayInst = data;
        }
        public Descs3Array(byte[] data, ref int offset)
        {
            offset = ((offset + 2 - 1) / 2) * 2;
            // The length check runs after alignment. From offset 7 the table starts at 8 and needs
            // 6 bytes, so data must hold at least 14 bytes or ArgumentOutOfRangeException is
            // thrown.
            if (data.Length - offset < 2 * ArrayLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            ArrayInst = new UInt16[ArrayLength];
            for (int i = 0; i < ArrayLength; i++)
            {
                ArrayInst[i] = Utility.ReadUInt16LittleEndian(data, offset + i * 2);
            }
            // Moves the caller's offset past the whole table, to 14 in the example above.
            offset = offset + ArrayLength * 2;
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            // A shorter array is accepted and zero-filled below; for example, one value gets two
            // zero entries appended.
            if (ArrayInst.Length > ArrayLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            output.Add(ArrayInst);
            for (int i = ArrayInst.Length; i < ArrayLength; i++)
            {
                output.Add((UInt16)0);
            }
            return output;
        }
    }
}
