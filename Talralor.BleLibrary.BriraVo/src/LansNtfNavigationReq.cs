
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Wraps a LanpNavigation. The block starts empty, so the alignment loop adds nothing and the
    /// output is exactly Parameters.Encode().
    /// </summary>
    public class LansNtfNavigationReq : IEncodable
    {
        /// <summary>
        /// Parameters (Alignment LanpNavigation.Alignment)
        /// </summary>
        private LanpNavigation _parameters;

        /// <summary>
        /// Parameters (Alignment LanpNavigation.Alignment)
        /// </summary>
        public LanpNavigation Parameters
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
        public LansNtfNavigationReq(LanpNavigation parameters)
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
            while (_result.Count % LanpNavigation.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            // Parameters must be set; a null value throws here.
            _result.Add(Parameters.Encode());
            return _result;
        }
    }
}
