
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encodes ConType, then Pass starting at a multiple of PaspcPassContent.Alignment. For
    /// example, if that alignment is 2, one zero byte follows ConType.
    /// </summary>
    public class PaspcEnableReq : IEncodable
    {
        /// <summary>
        /// ConType (Alignment 1)
        /// </summary>
        private byte _conType;

        /// <summary>
        /// Pass (Alignment PaspcPassContent.Alignment)
        /// </summary>
        private PaspcPassContent _pass;

        /// <summary>
        /// ConType (Alignment 1)
        /// </summary>
        public byte ConType
        {
            get
            {
                return _conType;
            }
            private set
            {
                _conType = value;
            }
        }
        /// <summary>
        /// Pass (Alignment PaspcPassContent.Alignment)
        /// </summary>
        public PaspcPassContent Pass
        {
            get
            {
                return _pass;
            }
            private set
            {
                _pass = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public PaspcEnableReq(byte conType, PaspcPassContent pass)
        {
            ConType = conType;
            Pass = pass;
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
            // align ConType
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(ConType);
            // align Pass
            while (_result.Count % PaspcPassContent.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            // Pass must be set; a null value throws here.
            _result.Add(Pass.Encode());
            return _result;
        }
    }
}
