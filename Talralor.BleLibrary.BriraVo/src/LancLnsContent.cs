/*
 * Groups a PrfSvc, a Chars5Array and a Descs3Array and converts them to and from bytes. Decoding
 * and encoding use the same order, and each part is aligned to its own Alignment before it is read
 * or written. Alignment is the largest of the three parts' alignments and is at least 1. Encode
 * pads the end of its block to that value.
 */
using System;
using System.Linq;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva {
    public class LancLnsContent : IEncodable {
        #region Properties

        public PrfSvc Svc {
            get; private set;
        }

        public Chars5Array Chars {
            get; private set;
        }

        public Descs3Array Descs {
            get; private set;
        }

        public static Int32 Alignment {
            get {
                // LancEnableReq and LancEnableRsp use this value to place the content, so it has
                // to cover the alignment of every part.
                return Math.Max(1, Math.Max(PrfSvc.Alignment, Math.Max(Chars5Array.Alignment, Descs3Array.Alignment))); 
            }
        }

        #endregion


        #region Constructors

        public LancLnsContent(PrfSvc svc, Chars5Array chars, Descs3Array descs) {
            // Set properties
            this.Svc = svc;
            this.Chars = chars;
            this.Descs = descs;
        }

        /// <summary>
        /// Each nested constructor advances the shared offset, so the parts must be read strictly
        /// in the order they were encoded.
        /// </summary>
        public LancLnsContent(Byte[] data, ref int offset) {
            // Retutn value
            offset = ((offset + PrfSvc.Alignment - 1) / PrfSvc.Alignment) * PrfSvc.Alignment; // Align
            this.Svc = new PrfSvc(data, ref offset);

            offset = ((offset + Chars5Array.Alignment - 1) / Chars5Array.Alignment) * Chars5Array.Alignment; // Align
            this.Chars = new Chars5Array(data, ref offset);

            offset = ((offset + Descs3Array.Alignment - 1) / Descs3Array.Alignment) * Descs3Array.Alignment; // Align
            this.Descs = new Descs3Array(data, ref offset);
        }

        #endregion


        #region Encodable Members

        public DataBlock Encode() {
            // Allocate byte array
            DataBlock b = new DataBlock();

            // Encode
            while (b.Count % PrfSvc.Alignment != 0) b.Add((byte)0);
            b.Add(this.Svc.Encode());

            while (b.Count % Chars5Array.Alignment != 0) b.Add((byte)0);
            b.Add(this.Chars.Encode());

            while (b.Count % Descs3Array.Alignment != 0) b.Add((byte)0);
            b.Add(this.Descs.Encode());

            while (b.Count % LancLnsContent.Alignment != 0) b.Add((byte)0);

            // Return
            return b;

        }

        #endregion

    }

}
