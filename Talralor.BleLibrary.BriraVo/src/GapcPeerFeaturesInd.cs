namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent after requesting the peer device controller features
    /// </summary>
    public class GapcPeerFeaturesInd
    {
        public FeaturesArray Features { get; private set; }


        public GapcPeerFeaturesInd(byte[] data, ref int offset)
        {
            // Offset is rounded up to FeaturesArray.Alignment before the array is decoded.
            offset = (offset + FeaturesArray.Alignment - 1) / FeaturesArray.Alignment * FeaturesArray.Alignment;
            Features = new FeaturesArray(data, ref offset);
        }
    }
}
