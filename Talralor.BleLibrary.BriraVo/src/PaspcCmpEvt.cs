
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Encode-only message of two bytes, Operation then Status, with no padding.
    /// </summary>
    public class PaspcCmpEvt : IEncodable
    {
        /// <summary>
        /// Operation (Alignment 1)
        /// </summary>
        private byte _operation;

        /// <summary>
        /// Status (Alignment 1)
        /// </summary>
        private byte _status;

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
        public PaspcCmpEvt(byte operation, byte status)
        {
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
            // The alignment loops never add anything, because every count is a multiple of 1.
            DataBlock _result = new DataBlock();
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
            return _result;
        }
    }
}
