/*
 * Groups a PrfSvc, a five-element Chars5Array and a Descs4Array, and converts them to and from
 * bytes in that order. Decoding rounds the shared offset up to each part's alignment before
 * reading that part. Encoding pads its own block with zero bytes in the same places, then pads the
 * end to the overall Alignment. Both paths must keep the same part order and alignment steps, or
 * every later field shifts.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcCpsContent : IEncodable
    {
        /// <summary>
        /// Takes the strictest alignment of the three parts, never less than 1. Enclosing messages
        /// use this value to place the whole content.
        /// </summary>
        public static int Alignment {get{ return Math.Max(Math.Max(Math.Max((1),PrfSvc.Alignment),Chars5Array.Alignment),Descs4Array.Alignment);}}
        PrfSvc svc;
        public PrfSvc Svc { get { return svc; } private set { svc = value; } }
        Chars5Array chars;
        public Chars5Array Chars { get { return chars; } private set { chars = value; } }
        Descs4Array descs;
        public Descs4Array Descs { get { return descs; } private set { descs = value; } }
        public CppcCpsContent(PrfSvc svc,Chars5Array chars,Descs4Array descs)
        {
            Svc = svc;
            Chars = chars;
            Descs = descs;
        }
        public CppcCpsContent(byte[] data,ref int offset)
        {
            // Each rounding works on absolute positions in data. For example, offset 6 with
            // alignment 4 gives (6+3)/4*4 = 8, while offset 8 stays at 8.
            offset = ((offset + (PrfSvc.Alignment) - 1) / (PrfSvc.Alignment)) * (PrfSvc.Alignment);
            Svc = new PrfSvc(data,ref offset);
            offset = ((offset + (Chars5Array.Alignment) - 1) / (Chars5Array.Alignment)) * (Chars5Array.Alignment);
            Chars = new Chars5Array(data,ref offset);
            offset = ((offset + (Descs4Array.Alignment) - 1) / (Descs4Array.Alignment)) * (Descs4Array.Alignment);
            Descs = new Descs4Array(data,ref offset);
        }
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while(block.Count % (PrfSvc.Alignment) != 0)
                block.Add((byte)0);
            block.Add(Svc.Encode());
            while(block.Count % (Chars5Array.Alignment) != 0)
                block.Add((byte)0);
            block.Add(Chars.Encode());
            while(block.Count % (Descs4Array.Alignment) != 0)
                block.Add((byte)0);
            block.Add(Descs.Encode());
            // Trailing padding makes the total length a multiple of Alignment. For example, with
            // Alignment 4, a 13-byte body gets three zero bytes.
            while(block.Count % Alignment != 0)
                block.Add((byte)0);
            return block;
        }
    }
}
