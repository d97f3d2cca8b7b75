/*
 * Reads one Status byte and moves offset past it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsNtfCpVectorRsp
    {        
        private byte status;                
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
                
        public CppsNtfCpVectorRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
        }
}
}
