
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Wraps a LanpLocSpeed, placing it at a multiple of LanpLocSpeed.Alignment. Since the block
    /// starts empty, no padding is ever added before it.
    /// </summary>
    public class LansNtfLocSpeedReq : IEncodable
    {
        /// <summary>
        /// Parameters (Alignment LanpLocSpeed.Alignment)
        /// </summary>
        private LanpLocSpeed _parameters;

        /// <summary>
        /// Parameters (Alignment LanpLocSpeed.Alignment)
        /// </summary>
        public LanpLocSpeed Parameters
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
        public LansNtfLocSpeedReq(LanpLocSpeed parameters)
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
            while (_result.Count % LanpLocSpeed.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            // Parameters must be set; a null value throws here.
            _result.Add(Parameters.Encode());
            return _result;
        }
    }
}
