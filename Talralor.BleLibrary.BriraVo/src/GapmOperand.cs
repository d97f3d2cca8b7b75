/*
 * Wraps a 16-byte array that is either decoded from a buffer or taken from the caller. Every
 * successful Encode emits exactly 16 bytes, zero-filling arrays that are too short.
 */
using System;
using Newtonsoft.Json;
using Talralor.DotNETLibrary;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmOperand : IEncodable
    {
        [JsonProperty(Order = 0)]
        public Byte[] ArrayInst { get; private set; }

        public static int Alignment { get { return 1; } }
        public static readonly int ArrayLength = 16;

        public GapmOperand(Byte[] data)
        {
            ArrayInst = data;
        }

        public GapmOperand(Byte[] data, ref int offset)
        {
            offset = (offset + Alignment - 1) / Alignment * Alignment;
            // Throws ArgumentOutOfRangeException when fewer than 16 bytes remain after offset.
            // Alignment is 1, so the rounding above never moves offset.
            if ((data.Length - offset) < ArrayLength)
                throw new ArgumentOutOfRangeException();
            ArrayInst = new Byte[ArrayLength];
            Array.Copy(data, offset, ArrayInst, 0, ArrayLength);
            offset += ArrayLength;
        }

        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            if (ArrayInst.Length > ArrayLength)
                throw new ArgumentOutOfRangeException();
            b.Add(ArrayInst);
            // A 10-byte array gets 6 zero bytes here; arrays longer than 16 were already rejected
            // above.
            for (int i = ArrayInst.Length; i < ArrayLength; i++)
            {
                b.Add((byte)0);
            }
            return b;
        }
    }
}
