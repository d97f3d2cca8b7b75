/*
 * Parses an indication made of a GapcBond request byte followed by its GapcBondReqData, aligning
 * the offset between the two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcBondReqInd
    {
        private GapcBond mRequest;
        private GapcBondReqData mData;

        public GapcBond Request 
        {
            get
            {
                return mRequest;
            }

            private set
            {
                mRequest = value;
            }
        }

        public GapcBondReqData Data 
        {
            get
            {
                return mData;
            }

            private set
            {
                mData = value;
            }
        }

        public GapcBondReqInd(byte[] data, ref int offset)
        {
            this.Request = (GapcBond)Utility.ReadUInt8(data, offset++);
            // GapcBondReqData.Alignment is 1, so the round-up changes nothing: offset 1 stays
            // ((1+0)/1)*1 = 1. The data is therefore read directly after the request byte.
            offset = ((offset + GapcBondReqData.Alignment - 1) / GapcBondReqData.Alignment) * GapcBondReqData.Alignment;
            this.Data = new GapcBondReqData(data, ref offset);
        }
    }
}
