/*
 * Parses two single bytes, Conidx and CharCode, then a little-endian 16-bit NtfCfg read at the
 * next even offset, leaving offset just past it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsCfgNtfindInd
    {        
        private byte conidx;
        private byte charCode;
        private ushort ntfCfg;                
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public byte CharCode
        {
            get { return charCode; }
            private set { charCode = value; }
        }
        public ushort NtfCfg
        {
            get { return ntfCfg; }
            private set { ntfCfg = value; }
        }
                
        public CppsCfgNtfindInd(byte[] data, ref int offset)
        {
            this.Conidx = Utility.ReadUInt8(data, offset++);
            this.CharCode = Utility.ReadUInt8(data, offset++);
            // Starting at 0, the two bytes leave offset 2, already even, and offset ends at 4.
            // Starting at 1 would round 3 up to 4 and end at 6.
            offset = ((offset + 2 - 1) / 2) * 2;
            this.NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
            offset = offset + 2;
        }
}
}
