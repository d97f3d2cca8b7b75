
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encode-only message of three single bytes in the order Conidx, Operation, Status. The
    /// alignment loops never add padding because every count is a multiple of 1.
    /// </summary>
    public class LansCmpEvt : IEncodable
    {
        /// <summary>
        /// Conidx (Alignment 1)
        /// </summary>
        private byte _conidx;

        /// <summary>
        /// Operation (Alignment 1)
        /// </summary>
        private byte _operation;

        /// <summary>
        /// Status (Alignment 1)
        /// </summary>
        private byte _status;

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
        /// Operation (Alignment 1)
        /// </summary>
        public byte Operation
        {
            get
            {
                return _operation;
            }
            private set
            {
                _operation = value;
            }
        }
        /// <summary>
        /// Status (Alignment 1)
        /// </summary>
        public byte Status
        {
            get
            {
                return _status;
            }
            private set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public LansCmpEvt(byte conidx, byte operation, byte status)
        {
            Conidx = conidx;
            Operation = operation;
            Status = status;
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
            // align Operation
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(Operation);
            // align Status
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(Status);
            // No trailing padding is added, so the encoded result is always exactly 3 bytes.
            return _result;
        }
    }
}
