
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Wraps a LanpPosq at offset 0 with no extra padding, so the encoded bytes are exactly
    /// Parameters.Encode().
    /// </summary>
    public class LansUpdPosQReq : IEncodable
    {
        /// <summary>
        /// Parameters (Alignment LanpPosq.Alignment)
        /// </summary>
        private LanpPosq _parameters;

        /// <summary>
        /// Parameters (Alignment LanpPosq.Alignment)
        /// </summary>
        public LanpPosq Parameters
        {
            get
            {
                return _parameters;
            }
            private set
            {
                _parameters = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public LansUpdPosQReq(LanpPosq parameters)
        {
            Parameters = parameters;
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
            // align Parameters
            while (_result.Count % LanpPosq.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            // Parameters must be set; a null value throws here.
            _result.Add(Parameters.Encode());
            return _result;
        }
    }
}
