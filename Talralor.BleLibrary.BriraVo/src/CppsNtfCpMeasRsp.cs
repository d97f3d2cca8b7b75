/*
 * Parses a single Status byte and advances offset by one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsNtfCpMeasRsp
    {        
        private byte status;                
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
                
        public CppsNtfCpMeasRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
}
}
