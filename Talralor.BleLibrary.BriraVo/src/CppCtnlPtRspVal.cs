/*
 * Holds a control point response value as a tagged union: a uint, ushort, short or byte member, or
 * a PrfDateTime, with a private selector that names the member in use. Each typed constructor sets
 * the selector, stores its argument and clears every other member. The byte-array constructor
 * instead fills every member from the same starting position, each rounded to its own alignment.
 * Encode switches on the selector and writes only that member, or the nested PrfDateTime's own
 * encoding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppCtnlPtRspVal : IEncodable
    {
        /// <summary>
        /// Names the union member an instance carries, so Encode knows which single field to write.
        /// </summary>
        private enum UnionSelection
        {
            SuppLoc,
            OtherUint16,
            OffsetComp,
            SamplingRate,
            FactoryCalibration
        }

        private UnionSelection unionSelection;
        /// <summary>
        /// Backing fields for the union members; after a typed constructor only the selected one
        /// holds the argument and the rest are 0 or null.
        /// </summary>
        private uint suppLoc;
        private ushort otherUint16;
        private short offsetComp;
        private byte samplingRate;
        private PrfDateTime factoryCalibration;

        /// <summary>
        /// Get the alignment parameter.
        /// </summary>
        public static int Alignment
        {
            // The same 4-byte boundary the byte-array constructor rounds to before reading the
            // 32-bit SuppLoc.
            get { return 4; }
        }

        public uint SuppLoc
        {
            get { return suppLoc; }
            private set { suppLoc = value; }
        }

        public ushort OtherUint16
        {
            get { return otherUint16; }
            private set { otherUint16 = value; }
        }

        public short OffsetComp
        {
            get { return offsetComp; }
            private set { offsetComp = value; }
        }

        public byte SamplingRate
        {
            get { return samplingRate; }
            private set { samplingRate = value; }
        }

        public PrfDateTime FactoryCalibration
        {
            get { return factoryCalibration; }
            private set { factoryCalibration = value; }
        }

        /// <summary>
        /// Overloads are chosen by the argument's static type, so an untyped literal such as 5
        /// binds to the byte overload and selects SamplingRate. Cast the argument to reach another
        /// member.
        /// </summary>
        public CppCtnlPtRspVal(uint suppLoc)
        {
            this.unionSelection = UnionSelection.SuppLoc;
            this.SuppLoc = suppLoc;
            this.OtherUint16 = 0;
            this.OffsetComp = 0;
            this.SamplingRate = 0;
            this.FactoryCalibration = null;
        }

        public CppCtnlPtRspVal(ushort otherUint16)
        {
            this.unionSelection = UnionSelection.OtherUint16;
            this.OtherUint16 = otherUint16;
            this.SuppLoc = 0;
            this.OffsetComp = 0;
            this.SamplingRate = 0;
            this.FactoryCalibration = null;
        }

        public CppCtnlPtRspVal(short offsetComp)
        {
            this.unionSelection = UnionSelection.OffsetComp;
            this.OffsetComp = offsetComp;
            this.SuppLoc = 0;
            this.OtherUint16 = 0;
            this.SamplingRate = 0;
            this.FactoryCalibration = null;
        }

        public CppCtnlPtRspVal(byte samplingRate)
        {
            this.unionSelection = UnionSelection.SamplingRate;
            this.SamplingRate = samplingRate;
            this.SuppLoc = 0;
            this.OtherUint16 = 0;
            this.OffsetComp = 0;
            this.FactoryCalibration = null;
        }

        /// <summary>
        /// Encode calls Encode on this member when it is selected, so the argument must be non-null
        /// for encoding.
        /// </summary>
        public CppCtnlPtRspVal(PrfDateTime factoryCalibration)
        {
            this.unionSelection = UnionSelection.FactoryCalibration;
            this.FactoryCalibration = factoryCalibration;
            this.SuppLoc = 0;
            this.OtherUint16 = 0;
            this.OffsetComp = 0;
            this.SamplingRate = 0;
        }
        /// <summary>
        /// Decodes the union bytes at offset by reading every member from that same start, each
        /// rounded up to its own alignment. For offset 5, SuppLoc is read at 8, OtherUint16 and
        /// OffsetComp at 6, and SamplingRate and FactoryCalibration at 5. The caller's offset is
        /// not moved.
        /// </summary>
        public CppCtnlPtRspVal(byte[] data, ref int offset)
        {
            // Each read has its own try with an empty catch. A member whose read throws keeps its
            // default of 0 or null, and the remaining reads still run.
            try
            {
                int tempOffset1 = ((offset + 4 - 1) / 4) * 4;
                this.SuppLoc = Utility.ReadUInt32LittleEndian(data, tempOffset1);
            }
            catch { }
            try
            {
                int tempOffset2 = ((offset + 2 - 1) / 2) * 2;
                this.OtherUint16 = Utility.ReadUInt16LittleEndian(data, tempOffset2);
            }
            catch { }
            try
            {
                int tempOffset3 = ((offset + 2 - 1) / 2) * 2;
                this.OffsetComp = Utility.ReadInt16LittleEndian(data, tempOffset3);
            }
            catch { }
            try
            {
                this.SamplingRate = Utility.ReadUInt8(data, offset);
            }
            catch { }
            try
            {
                int tempOffset4 = offset;
                // The nested parse gets a copy of offset, so it cannot move the caller's position.
                this.FactoryCalibration = new PrfDateTime(data, ref tempOffset4);
            }
            catch { }
        }
         /// <summary>
         /// Builds the selected member in a scratch block, then appends that block to a fresh
         /// result block, which is returned.
         /// </summary>
         public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            DataBlock updatedatablock1 = new DataBlock();
            switch (this.unionSelection)
            {
                case UnionSelection.SuppLoc:
                    updatedatablock1.Add((UInt32)this.SuppLoc);  
                    break;
                case UnionSelection.OtherUint16:
                    updatedatablock1.Add((UInt16)this.OtherUint16);  
                    break;
                case UnionSelection.OffsetComp:
                    updatedatablock1.Add((Int16)this.OffsetComp);  
                    break;
                case UnionSelection.SamplingRate:
                    updatedatablock1.Add((byte)this.SamplingRate);  
                    break;
                case UnionSelection.FactoryCalibration:
                    // The nested encoding replaces the scratch block outright, so
                    // FactoryCalibration must be non-null when it is selected.
                    updatedatablock1 = this.FactoryCalibration.Encode(); 
                    break;
            }
            bytedatablock1.Add(updatedatablock1);

            for (int counter = updatedatablock1.Count; counter < 0; counter++)
                bytedatablock1.Add((byte)0);
            return bytedatablock1;
        }
    }
}
