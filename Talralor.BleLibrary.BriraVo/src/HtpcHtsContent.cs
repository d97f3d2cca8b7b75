/*
 * Groups a PrfSvc, a Chars4Array and a Descs4Array into one aligned content block. The byte-array
 * constructor and Encode both handle the three parts in the same order, and each part starts on
 * its own type's boundary. Both end by rounding to the block's overall Alignment, so trailing
 * padding is consumed on decode and emitted on encode. HtpcEnableRsp reads this block out of its
 * reply.
 */
using System;
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcHtsContent : IEncodable
    {
        private PrfSvc svc;
        private Chars4Array chars;
        private Descs4Array descs;
        public static int Alignment
        {
            // The block's boundary is the largest of its three parts' boundaries and is never
            // below 1.
            get { return Math.Max(Math.Max(Math.Max(1, PrfSvc.Alignment), Chars4Array.Alignment), Descs4Array.Alignment); }
        }
        public PrfSvc Svc
        {
            get { return svc; }
            private set { svc = value; }
        }
        public Chars4Array Chars
        {
            get { return chars; }
            private set { chars = value; }
        }
        public Descs4Array Descs
        {
            get { return descs; }
            private set { descs = value; }
        }
        public HtpcHtsContent(PrfSvc svc, Chars4Array chars, Descs4Array descs)
        {
            Svc = svc;
            Chars = chars;
            Descs = descs;
        }
        public HtpcHtsContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            Svc = new PrfSvc(data, ref offset);
            offset = (offset + Chars4Array.Alignment - 1) / Chars4Array.Alignment * Chars4Array.Alignment;
            Chars = new Chars4Array(data, ref offset);
            offset = (offset + Descs4Array.Alignment - 1) / Descs4Array.Alignment * Descs4Array.Alignment;
            Descs = new Descs4Array(data, ref offset);
            // Skips the trailing padding so the caller's offset lands after the whole padded
            // block, e.g. with Alignment 4 an offset of 30 moves to 32.
            offset = (offset + Alignment - 1) / Alignment * Alignment;
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % PrfSvc.Alignment != 0) { b.Add((byte)0); }
            b.Add(Svc.Encode());
            while (b.Count % Chars4Array.Alignment != 0) { b.Add((byte)0); }
            b.Add(Chars.Encode());
            while (b.Count % Descs4Array.Alignment != 0) { b.Add((byte)0); }
            b.Add(Descs.Encode());
            // Mirrors the decoder's final rounding, so an encoded block and a decoded one take the
            // same number of bytes.
            while (b.Count % Alignment != 0) { b.Add((byte)0); }
            return b;
        }
    }
}
