/*
 * Decodes a get-device-info confirmation as a request byte followed by a GapcDevInfoVal aligned to
 * 2 bytes.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcGetDevInfoCfm
    {
        private GapcOperation mReq;
        private GapcDevInfoVal mInfo;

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

        public GapcDevInfoVal Info 
        {
            get
            {
                return mInfo;
            }

            private set
            {
                mInfo = value;
            }
        }

        public GapcGetDevInfoCfm(byte[] data, ref int offset)
        {
            this.Req = (GapcOperation)Utility.ReadUInt8(data, offset++);
            // After the request byte at 0, offset 1 rounds up to 2. GapcDevInfoVal's reader does
            // not move offset, so the caller's offset ends at that aligned position.
            offset = ((offset + GapcDevInfoVal.Alignment - 1) / GapcDevInfoVal.Alignment) * GapcDevInfoVal.Alignment;
            this.Info = new GapcDevInfoVal(data, ref offset);
        }
    }
}
