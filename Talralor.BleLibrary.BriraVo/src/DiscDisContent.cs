/*
 * Pairs a PrfSvc with a Chars9Array and lays them out one after the other, each aligned to its own
 * Alignment. Decoding moves the shared offset through both parts in that order. Encoding pads
 * before each part and again at the end.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class DiscDisContent : IEncodable
    {
        /// <summary>
        /// The combined alignment is the larger of the two parts' alignments and is never below 1.
        /// </summary>
        public static int Alignment => Math.Max(Math.Max(1, PrfSvc.Alignment), Chars9Array.Alignment);
        public PrfSvc Svc { get; private set; }
        public Chars9Array Chars { get; private set; }

        public DiscDisContent(PrfSvc svc, Chars9Array chars)
        {
            Svc = svc;
            Chars = chars;
        }
        public DiscDisContent(byte[] data, ref int offset)
        {
            offset = ((offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment) * PrfSvc.Alignment;
            Svc = new PrfSvc(data, ref offset);
            offset = ((offset + Chars9Array.Alignment - 1) / Chars9Array.Alignment) * Chars9Array.Alignment;
            Chars = new Chars9Array(data, ref offset);
        }


        public DataBlock Encode()
        {
            var output = new DataBlock();
            while ((output.Count % PrfSvc.Alignment) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Svc.Encode());
            while ((output.Count % Chars9Array.Alignment) != 0)
            {
                output.Add((Byte)0);
            }
            output.Add(Chars.Encode());
            // The final padding makes the encoded length a multiple of Alignment.
            while ((output.Count % Alignment) != 0)
            {
                output.Add((Byte)0);
            }
            return output;
        }
    }
}
