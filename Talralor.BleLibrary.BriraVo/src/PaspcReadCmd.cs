
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encode-only command made of a single ReadCode byte, which is always exactly 1 byte.
    /// </summary>
    public class PaspcReadCmd : IEncodable
    {
        /// <summary>
        /// ReadCode (Alignment 1)
        /// </summary>
        private byte _readCode;

        /// <summary>
        /// ReadCode (Alignment 1)
        /// </summary>
        public byte ReadCode
        {
            get
            {
                return _readCode;
            }
            private set
            {
                _readCode = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public PaspcReadCmd(byte readCode)
        {
            ReadCode = readCode;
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
            // align ReadCode
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(ReadCode);
            return _result;
        }
    }
}
