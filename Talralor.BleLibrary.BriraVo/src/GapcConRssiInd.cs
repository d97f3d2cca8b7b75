/*
 * Decodes one signed byte as the RSSI and advances the offset by one; raw values above 127 come
 * out negative, so 200 reads as -56.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcConRssiInd
    {
        private sbyte mRssi;

        public sbyte Rssi 
        {
            get
            {
                return mRssi;
            }

            private set
            {
                mRssi = value;
            }
        }

        public GapcConRssiInd(byte[] data, ref int offset)
        {
            this.Rssi = Utility.ReadInt8(data, offset++);
        }
    }
}
