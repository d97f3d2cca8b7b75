/*
 * Holds a long-term key record and converts it to and from bytes, placing each field at its own
 * alignment boundary. The byte-array constructor and Encode use the same field order and the same
 * padding rules.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcLtk : IEncodable
    {
        /// <summary>
        /// The record's alignment is the largest of its fields' alignments; the literals 1 and 2
        /// stand for the byte and ushort fields.
        /// </summary>
        public static int Alignment => Math.Max(Math.Max(Math.Max(Math.Max(1, GapSecKey.Alignment), 2), RandNb.Alignment), 1);
        public GapSecKey Ltk { get; private set; }
        public ushort Ediv { get; private set; }
        public RandNb Randnb { get; private set; }
        public byte KeySize { get; private set; }


        public GapcLtk(GapSecKey ltk, ushort ediv, RandNb randnb, byte keySize)
        {
            Ltk = ltk;
 Ediv = ediv;
 Randnb = randnb;
 KeySize = keySize;
        }


        public GapcLtk(byte[] data, ref int offset)
        {
            // Rounds up to a multiple of the key's alignment; with alignment 4, offset 5 becomes
            // (5+3)/4*4 = 8.
            offset = (offset + GapSecKey.Alignment - 1) / GapSecKey.Alignment * GapSecKey.Alignment;
            Ltk = new GapSecKey(data, ref offset);
            offset = (offset + 1) / 2 * 2;
            Ediv = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + RandNb.Alignment - 1) / RandNb.Alignment * RandNb.Alignment;
            Randnb = new RandNb(data, ref offset);
            KeySize = Utility.ReadUInt8( data, offset++);
        }
        

        public DataBlock Encode()
        {
            var b = new DataBlock();
            while (b.Count % GapSecKey.Alignment != 0) b.Add((byte)0);
            b.Add(Ltk.Encode());
            while (b.Count % 2 != 0) b.Add((byte)0);
            b.Add(Ediv);
            while (b.Count % RandNb.Alignment != 0) b.Add((byte)0);
            b.Add(Randnb.Encode());
            while (b.Count % 1 != 0) b.Add((byte)0);
            b.Add(KeySize);
            while (b.Count % Alignment != 0) b.Add((byte)0);
            return b;
        }
    }
}
