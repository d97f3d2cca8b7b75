/*
 * Holds a value tag as a tagged union of a uint SensorFeat, a CppCpMeas, a CppCpVector, a ushort
 * NtfCfg or a byte SensorLoc, with a private selector naming the member in use. Each typed
 * constructor sets the selector and clears every other member to 0 or null. The byte-array
 * constructor reads every member from the same start, each at its own alignment. Encode writes
 * only the selected member, or the nested object's own encoding.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppcValueTag : IEncodable
    {
        /// <summary>
        /// Selector that Encode switches on to pick the single member to write.
        /// </summary>
        private enum UnionSelection
        {
            SensorFeat,
            CpMeas,
            CpVector,
            NtfCfg,
            SensorLoc
        }

        private UnionSelection unionSelection;
        private uint sensorFeat;
        private CppCpMeas cpMeas;
        private CppCpVector cpVector_;
        private ushort ntfCfg;
        private byte sensorLoc;

        /// <summary>
        /// Get the alignment parameter.
        /// </summary>
        public static int Alignment
        {
            // Matches the 4-byte rounding applied before the 32-bit SensorFeat read, and the
            // rounding CppcValueInd and CppcValueMeasInd do before parsing a tag.
            get { return 4; }
        }

        public uint SensorFeat
        {
            get { return sensorFeat; }
            private set { sensorFeat = value; }
        }

        public CppCpMeas CpMeas
        {
            get { return cpMeas; }
            private set { cpMeas = value; }
        }

        public CppCpVector CpVector
        {
            get { return cpVector_; }
            private set { cpVector_ = value; }
        }

        public ushort NtfCfg
        {
            get { return ntfCfg; }
            private set { ntfCfg = value; }
        }

        public byte SensorLoc
        {
            get { return sensorLoc; }
            private set { sensorLoc = value; }
        }

        /// <summary>
        /// The argument's static type picks the overload; an untyped literal such as 3 binds to the
        /// byte overload and yields a SensorLoc tag.
        /// </summary>
        public CppcValueTag(uint sensorFeat)
        {
            this.unionSelection = UnionSelection.SensorFeat;
            this.SensorFeat = sensorFeat;
            this.CpMeas = null;
            this.CpVector = null;
            this.NtfCfg = 0;
            this.SensorLoc = 0;
        }

        /// <summary>
        /// Encode calls CpMeas.Encode when this member is selected, so the argument must be
        /// non-null for encoding.
        /// </summary>
        public CppcValueTag(CppCpMeas cpMeas)
        {
            this.unionSelection = UnionSelection.CpMeas;
            this.CpMeas = cpMeas;
            this.SensorFeat = 0;
            this.CpVector = null;
            this.NtfCfg = 0;
            this.SensorLoc = 0;
        }

        /// <summary>
        /// Like CpMeas, this member is dereferenced by Encode and must be non-null when selected.
        /// </summary>
        public CppcValueTag(CppCpVector cpVector)
        {
            this.unionSelection = UnionSelection.CpVector;
            this.CpVector = cpVector;
            this.SensorFeat = 0;
            this.CpMeas = null;
            this.NtfCfg = 0;
            this.SensorLoc = 0;
        }

        public CppcValueTag(ushort ntfCfg)
        {
            this.unionSelection = UnionSelection.NtfCfg;
            this.NtfCfg = ntfCfg;
            this.SensorFeat = 0;
            this.CpMeas = null;
            this.CpVector = null;
            this.SensorLoc = 0;
        }

        public CppcValueTag(byte sensorLoc)
        {
            this.unionSelection = UnionSelection.SensorLoc;
            this.SensorLoc = sensorLoc;
            this.SensorFeat = 0;
            this.CpMeas = null;
            this.CpVector = null;
            this.NtfCfg = 0;
        }
        /// <summary>
        /// Every member is read from the caller's offset, rounded up to that member's alignment.
        /// Offset 5 puts SensorFeat at 8, NtfCfg at 6, and CpMeas, CpVector and SensorLoc at 5.
        /// Offset itself is left unchanged.
        /// </summary>
        public CppcValueTag(byte[] data, ref int offset)
        {
            // A read that throws is swallowed, leaving that member at 0 or null, and parsing
            // continues with the next member.
            try
            {
                int tempOffset1 = ((offset + 4 - 1) / 4) * 4;
                this.SensorFeat = Utility.ReadUInt32LittleEndian(data, tempOffset1);
            }
            catch { }
            try
            {
                // Nested parsers get a copy of offset, so their advancing does not reach the
                // caller.
                int tempOffset2 = offset;
                this.CpMeas = new CppCpMeas(data, ref tempOffset2);
            }
            catch { }
            try
            {
                int tempOffset3 = offset;
                this.CpVector = new CppCpVector(data, ref tempOffset3);
            }
            catch { }
            try
            {
                int tempOffset4 = ((offset + 2 - 1) / 2) * 2;
                this.NtfCfg = Utility.ReadUInt16LittleEndian(data, tempOffset4);
            }
            catch { }
            try
            {
                this.SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch { }
        }
         /// <summary>
         /// Writes the selected member into a scratch block, then appends it to the returned block.
         /// </summary>
         public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            DataBlock updatedatablock1 = new DataBlock();
            switch (this.unionSelection)
            {
                case UnionSelection.SensorFeat:
                    updatedatablock1.Add((UInt32)this.SensorFeat);  
                    break;
                case UnionSelection.CpMeas:
                    // Both object members replace the scratch block with their own encoding
                    // instead of appending to it.
                    updatedatablock1 = this.CpMeas.Encode(); 
                    break;
                case UnionSelection.CpVector:
                    updatedatablock1 = this.CpVector.Encode(); 
                    break;
                case UnionSelection.NtfCfg:
                    updatedatablock1.Add((UInt16)this.NtfCfg);  
                    break;
                case UnionSelection.SensorLoc:
                    updatedatablock1.Add((byte)this.SensorLoc);  
                    break;
            }
            bytedatablock1.Add(updatedatablock1);

            for (int counter = updatedatablock1.Count; counter < 0; counter++)
                bytedatablock1.Add((byte)0);
            return bytedatablock1;
        }
    }
}
