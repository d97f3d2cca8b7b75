/*
 * Decodes a single byte, cast to GapcOperation, as the request code, and advances the offset by
 * one so the caller can keep reading.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcGetDevInfoReqInd
    {
        private GapcOperation mReq;

        public GapcOperation Req 
        {
            get
            {
                return mReq;
            }

            private set
            {
                mReq = value;
            }
        }

        public GapcGetDevInfoReqInd(byte[] data, ref int offset)
        {
            this.Req = (GapcOperation)Utility.ReadUInt8(data, offset++);
        }
    }
}
