/*
 * Parses a control point request: Conidx and OpCode bytes, then a CppsCtnlPtReqIndValue union
 * starting at the next 4-byte boundary.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsCtnlPtReqInd
    {        
        private byte conidx;
        private byte opCode;
        private CppsCtnlPtReqIndValue value;                
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public byte OpCode
        {
            get { return opCode; }
            private set { opCode = value; }
        }
        public CppsCtnlPtReqIndValue Value
        {
            get { return value; }
            private set { this.value = value; }
        }
                
        public CppsCtnlPtReqInd(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
            this.OpCode = Utility.ReadUInt8(data, offset++);
            // Two header bytes from offset 0 leave 2, which rounds up to 4, skipping two padding
            // bytes.
            offset = ((offset + 4 - 1) / 4) * 4;
            this.Value = new CppsCtnlPtReqIndValue(data, ref offset);
        }
}
}
