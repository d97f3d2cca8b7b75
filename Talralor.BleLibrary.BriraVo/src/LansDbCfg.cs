
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encodes LnFeature as a 4-byte value followed by the PrflConfig byte, 5 bytes in all. Unlike
    /// some other messages, no padding is added at the end.
    /// </summary>
    public class LansDbCfg : IEncodable
    {
        /// <summary>
        /// LnFeature (Alignment 4)
        /// </summary>
        private uint _lnFeature;

        /// <summary>
        /// PrflConfig (Alignment 1)
        /// </summary>
        private byte _prflConfig;

        /// <summary>
        /// LnFeature (Alignment 4)
        /// </summary>
        public uint LnFeature
        {
            get
            {
                return _lnFeature;
            }
            private set
            {
                _lnFeature = value;
            }
        }
        /// <summary>
        /// PrflConfig (Alignment 1)
        /// </summary>
        public byte PrflConfig
        {
            get
            {
                return _prflConfig;
            }
            private set
            {
                _prflConfig = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public LansDbCfg(uint lnFeature, byte prflConfig)
        {
            LnFeature = lnFeature;
            PrflConfig = prflConfig;
        }

        /// <summary>
        /// Encode this instance into a byte array.
        ///
        /// The array is padded to a multiple of the alignment with bytes of value zero.
        /// </summary>
        /// <return>The encoded instance.</return>
        public DataBlock Encode()
        {
            DataBlock _result = new DataBlock();
            // align LnFeature
            while (_result.Count % 4 != 0)
            {
                _result.Add((byte)0x00);
            }
            // This relies on the DataBlock.Add overload for uint to write 4 bytes; the 4-byte
            // alignment above assumes exactly that width.
            _result.Add(LnFeature);
            // align PrflConfig
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(PrflConfig);
            return _result;
        }
    }
}
