/*
 * Decodes a response holding one status byte and advances the shared offset by one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class HtptTempSendRsp
    {
        private byte status;
        public byte Status
        {
            get { return status; }
            private set { status = value; }
        }
        public HtptTempSendRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
