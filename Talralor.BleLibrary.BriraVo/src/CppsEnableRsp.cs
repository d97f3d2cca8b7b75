/*
 * Parses an enable response from two consecutive bytes, Conidx then Status, moving the caller's
 * offset forward by two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CppsEnableRsp
    {        
        private byte conidx;
        private byte status;                
        public byte Conidx
        {
            get { return conidx; }
            private set { conidx = value; }
        }
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
                
        public CppsEnableRsp(byte[] data, ref int offset)
        {
            // The post-increment reads at the current offset and then advances it for the next
            // field.
            this.Conidx = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
        }
}
}
