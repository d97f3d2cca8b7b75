/*
 * Pairs a GapSecKey with a GapBdaddr and converts them to and from bytes using one layout: the key
 * at its own alignment, then the address at its own alignment. Encoding also appends trailing
 * zeros so the total length is a multiple of the larger of the two alignments.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcIrk : IEncodable
    {
        private GapSecKey mIrk;
        private GapBdaddr mAddr;

        /// <summary>
        /// Takes the largest member alignment and never goes below 1. For example, member
        /// alignments of 1 and 2 give 2.
        /// </summary>
        public static int Alignment { get { return Math.Max( Math.Max(1, GapSecKey.Alignment), GapBdaddr.Alignment); } }
        public GapSecKey Irk 
        {
            get
            {
                return mIrk;
            }

            private set
            {
                mIrk = value;
            }
        }

        public GapBdaddr Addr 
        {
            get
            {
                return mAddr;
            }

            private set
            {
                mAddr = value;
            }
        }

        public GapcIrk(GapSecKey irk, GapBdaddr addr)
        {
            this.Irk = irk;
            this.Addr = addr;
        }

        public GapcIrk(byte[] data, ref int offset)
        {
            offset = ((offset + GapSecKey.Alignment - 1) / GapSecKey.Alignment) * GapSecKey.Alignment;
            this.Irk = new GapSecKey(data, ref offset);
            offset = ((offset + GapBdaddr.Alignment - 1) / GapBdaddr.Alignment) * GapBdaddr.Alignment;
            this.Addr = new GapBdaddr(data, ref offset);
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();
            // Count starts at 0, so no padding comes before the key.
            while (block.Count % GapSecKey.Alignment != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.Irk.Encode());
            while (block.Count % GapBdaddr.Alignment != 0)
            {
                block.Add((byte)0);
            }

            block.Add(this.Addr.Encode());
            // Trailing pad: with Alignment 2, a 23-byte block gets one zero to reach 24, matching
            // the space the decoder's layout expects.
            while (block.Count % Alignment != 0)
            {
                block.Add((byte)0);
            }

            return block;
        }
    }
}
