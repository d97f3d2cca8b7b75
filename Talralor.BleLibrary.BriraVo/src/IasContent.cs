/*
 * Combines a PrfSvc with a PrfCharInf into one content block. The decoding constructor reads each
 * part at its type's boundary, with each nested constructor moving the offset. Encode writes the
 * parts in the same order and then pads to the combined Alignment.
 */
using System;
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class IasContent : IEncodable
    {
        private PrfSvc svc;
        private PrfCharInf alertLvlChar;
        public static int Alignment
        {
            // The block's boundary is the larger of the two parts' boundaries, and never less than
            // 1.
            get { return Math.Max(Math.Max(1, PrfSvc.Alignment), PrfCharInf.Alignment); }
        }
        public PrfSvc Svc
        {
            get { return svc; }
            private set { svc = value; }
        }
        public PrfCharInf AlertLvlChar
        {
            get { return alertLvlChar; }
            private set { alertLvlChar = value; }
        }
        public IasContent(PrfSvc svc, PrfCharInf alertLvlChar)
        {
            Svc = svc;
            AlertLvlChar = alertLvlChar;
        }
        public IasContent(byte[] data, ref int offset)
        {
            offset = (offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment * PrfSvc.Alignment;
            Svc = new PrfSvc(data, ref offset);
            offset = (offset + PrfCharInf.Alignment - 1) / PrfCharInf.Alignment * PrfCharInf.Alignment;
            AlertLvlChar = new PrfCharInf(data, ref offset);
        }
        public DataBlock Encode()
        {
            DataBlock b = new DataBlock();
            while (b.Count % PrfSvc.Alignment != 0) { b.Add((byte)0); }
            b.Add(Svc.Encode());
            while (b.Count % PrfCharInf.Alignment != 0) { b.Add((byte)0); }
            b.Add(AlertLvlChar.Encode());
            // Pads the end so the total length is a multiple of Alignment, e.g. 10 bytes with
            // Alignment 4 become 12.
            while (b.Count % Alignment != 0) { b.Add((byte)0); }
            return b;
        }
    }
}
