
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encodes Conidx, one pad byte, then PrflNtfIndCfg at offset 2, 4 bytes in all.
    /// </summary>
    public class LansEnableReq : IEncodable
    {
        /// <summary>
        /// Conidx (Alignment 1)
        /// </summary>
        private byte _conidx;

        /// <summary>
        /// PrflNtfIndCfg (Alignment 2)
        /// </summary>
        private ushort _prflNtfIndCfg;

        /// <summary>
        /// Conidx (Alignment 1)
        /// </summary>
        public byte Conidx
        {
            get
            {
                return _conidx;
            }
            private set
            {
                _conidx = value;
            }
        }
        /// <summary>
        /// PrflNtfIndCfg (Alignment 2)
        /// </summary>
        public ushort PrflNtfIndCfg
        {
            get
            {
                return _prflNtfIndCfg;
            }
            private set
            {
                _prflNtfIndCfg = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public LansEnableReq(byte conidx, ushort prflNtfIndCfg)
        {
            Conidx = conidx;
            PrflNtfIndCfg = prflNtfIndCfg;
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
            // align Conidx
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(Conidx);
            // align PrflNtfIndCfg
            while (_result.Count % 2 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(PrflNtfIndCfg);
            return _result;
        }
    }
}
