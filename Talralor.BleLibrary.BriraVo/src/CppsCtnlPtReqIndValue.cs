/*
 * Holds a control point request value as a tagged union of a uint CumulVal, a byte SensorLoc or a
 * ushort OtherUint16, with a private selector naming the member in use. Typed constructors set the
 * selector and zero the other two members. The byte-array constructor reads all three members from
 * the same start, each at its own alignment. Encode writes only the selected member.
 */
using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsCtnlPtReqIndValue : IEncodable
    {
        private enum UnionSelection
        {
            CumulVal,
            SensorLoc,
            OtherUint16
        }

        private UnionSelection unionSelection;
        private uint cumulVal;
        private byte sensorLoc;
        private ushort otherUint16;

        /// <summary>
        /// Get the alignment parameter.
        /// </summary>
        public static int Alignment
        {
            // The 4-byte boundary used for the CumulVal read, and by CppsCtnlPtReqInd before it
            // parses this value.
            get { return 4; }
        }

        public uint CumulVal
        {
            get { return cumulVal; }
            private set { cumulVal = value; }
        }

        public byte SensorLoc
        {
            get { return sensorLoc; }
            private set { sensorLoc = value; }
        }

        public ushort OtherUint16
        {
            get { return otherUint16; }
            private set { otherUint16 = value; }
        }

        /// <summary>
        /// The argument's static type decides the member: an untyped literal such as 7 binds to the
        /// byte overload and selects SensorLoc, so cast to uint or ushort for the others.
        /// </summary>
        public CppsCtnlPtReqIndValue(uint cumulVal)
        {
            this.unionSelection = UnionSelection.CumulVal;
            this.CumulVal = cumulVal;
            this.SensorLoc = 0;
            this.OtherUint16 = 0;
        }

        public CppsCtnlPtReqIndValue(byte sensorLoc)
        {
            this.unionSelection = UnionSelection.SensorLoc;
            this.SensorLoc = sensorLoc;
            this.CumulVal = 0;
            this.OtherUint16 = 0;
        }

        public CppsCtnlPtReqIndValue(ushort otherUint16)
        {
            this.unionSelection = UnionSelection.OtherUint16;
            this.OtherUint16 = otherUint16;
            this.CumulVal = 0;
            this.SensorLoc = 0;
        }
        /// <summary>
        /// Reads each member over the same bytes, rounding the start up to that member's size.
        /// Offset 5 reads CumulVal at 8, SensorLoc at 5 and OtherUint16 at 6. The caller's offset
        /// is not advanced.
        /// </summary>
        public CppsCtnlPtReqIndValue(byte[] data, ref int offset)
        {
            // Each read's exception is discarded, so a failed member stays 0 and the remaining
            // reads still run.
            try
            {
                int tempOffset1 = ((offset + 4 - 1) / 4) * 4;
                this.CumulVal = Utility.ReadUInt32LittleEndian(data, tempOffset1);
            }
            catch { }
            try
            {
                this.SensorLoc = Utility.ReadUInt8(data, offset);
            }
            catch { }
            try
            {
                int tempOffset2 = ((offset + 2 - 1) / 2) * 2;
                this.OtherUint16 = Utility.ReadUInt16LittleEndian(data, tempOffset2);
            }
            catch { }
        }
         /// <summary>
         /// Writes one, two or four bytes depending on the selector, built in a scratch block that
         /// is then appended to the returned block.
         /// </summary>
         public DataBlock Encode()
        {
            DataBlock bytedatablock1 = new DataBlock();
            DataBlock updatedatablock1 = new DataBlock();
            switch (this.unionSelection)
            {
                case UnionSelection.CumulVal:
                    updatedatablock1.Add((UInt32)this.CumulVal);  
                    break;
                case UnionSelection.SensorLoc:
                    updatedatablock1.Add((byte)this.SensorLoc);  
                    break;
                case UnionSelection.OtherUint16:
                    updatedatablock1.Add((UInt16)this.OtherUint16);  
                    break;
            }
            bytedatablock1.Add(updatedatablock1);

            for (int counter = updatedatablock1.Count; counter < 0; counter++)
                bytedatablock1.Add((byte)0);
            return bytedatablock1;
        }
    }
}
