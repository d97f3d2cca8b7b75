/*
 * Decodes a response that holds one status byte and moves the shared offset one byte past it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtpcHealthTempNtfCfgRsp
    {
        private byte status;
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public HtpcHealthTempNtfCfgRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
