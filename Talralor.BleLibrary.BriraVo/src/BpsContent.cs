/*
 * Groups a PrfSvc, a three-element Chars3Array and a Descs2Array, and converts them to and from
 * bytes in that order. Decoding rounds the shared offset up to each part's alignment before
 * reading that part. Encoding pads its own block with zero bytes the same way, then pads the end
 * to the overall Alignment. Changing the part order or an alignment step on one side shifts every
 * later field on the other.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BpsContent : IEncodable
    {
        /// <summary>
        /// Takes the strictest alignment of the three parts, never less than 1. Enclosing messages
        /// use this value to place the whole content.
        /// </summary>
        public static int Alignment {get{ return Math.Max(Math.Max(Math.Max((1),PrfSvc.Alignment),Chars3Array.Alignment),Descs2Array.Alignment);}}
        PrfSvc svc;
        public PrfSvc Svc { get { return svc; } private set { svc = value; } }
        Chars3Array chars;
        public Chars3Array Chars { get { return chars; } private set { chars = value; } }
        Descs2Array descs;
        public Descs2Array Descs { get { return descs; } private set { descs = value; } }
        public BpsContent(PrfSvc svc,Chars3Array chars,Descs2Array descs)
        {
            Svc = svc;
            Chars = chars;
            Descs = descs;
        }
        public BpsContent(byte[] data,ref int offset)
        {
            // Each rounding works on absolute positions in data. For example, offset 5 with
            // alignment 4 becomes 8 before the part is read.
            offset = ((offset + (PrfSvc.Alignment) - 1) / (PrfSvc.Alignment)) * (PrfSvc.Alignment);
            Svc = new PrfSvc(data,ref offset);
            offset = ((offset + (Chars3Array.Alignment) - 1) / (Chars3Array.Alignment)) * (Chars3Array.Alignment);
            Chars = new Chars3Array(data,ref offset);
            offset = ((offset + (Descs2Array.Alignment) - 1) / (Descs2Array.Alignment)) * (Descs2Array.Alignment);
            Descs = new Descs2Array(data,ref offset);
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % (PrfSvc.Alignment) != 0)
                block.Add((byte)0);
            block.Add(Svc.Encode());
            while(block.Count % (Chars3Array.Alignment) != 0)
                block.Add((byte)0);
            block.Add(Chars.Encode());
            while(block.Count % (Descs2Array.Alignment) != 0)
                block.Add((byte)0);
            block.Add(Descs.Encode());
            // Trailing padding makes the total length a multiple of Alignment. For example, with
            // Alignment 4, a 10-byte body gets two zero bytes.
            while(block.Count % Alignment != 0)
                block.Add((byte)0);
            return block;
        }
    }
}
