/*
 * Decodes an indication whose only content is a LeChnlMap. It first rounds the offset up to that
 * type's alignment, then lets LeChnlMap's parser advance the offset past the map.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcConChannelMapInd
    {
        private LeChnlMap mChMap;

        public LeChnlMap ChMap 
        {
            get
            {
                return mChMap;
            }

            private set
            {
                mChMap = value;
            }
        }

        public GapcConChannelMapInd(byte[] data, ref int offset)
        {
            offset = ((offset + LeChnlMap.Alignment - 1) / LeChnlMap.Alignment) * LeChnlMap.Alignment;
            this.ChMap = new LeChnlMap(data, ref offset);
        }
    }
}
