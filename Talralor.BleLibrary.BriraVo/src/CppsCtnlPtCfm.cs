/*
 * Parses a confirmation made of three bytes, Conidx, OpCode and Status, followed by a
 * CppsScCtnlPtCfmValue placed at the boundary that type's Alignment reports.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsCtnlPtCfm
    {        
        private byte conidx;
        private byte opCode;
        private byte status;
        private CppsScCtnlPtCfmValue value;                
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
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public CppsScCtnlPtCfmValue Value
        {
            get { return value; }
            private set { this.value = value; }
        }
                
        public CppsCtnlPtCfm(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
            this.OpCode = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
            // Rounds offset up to a multiple of the value's alignment. With an alignment of 4, the
            // three header bytes read from 0 leave offset 3, which becomes 4.
            offset = ((offset + CppsScCtnlPtCfmValue.Alignment - 1) / CppsScCtnlPtCfmValue.Alignment) * CppsScCtnlPtCfmValue.Alignment;
            this.Value = new CppsScCtnlPtCfmValue(data, ref offset);
        }
}
}
