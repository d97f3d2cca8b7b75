namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Decode-only response made of a single Status byte. The offset advances by 1.
    /// </summary>
    public class LansNtfLocSpeedRsp
    {
        /// <summary>
        /// Status (Alignment 1)
        /// </summary>
        private byte _status;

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
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LansNtfLocSpeedRsp(byte[] data, ref int offset)
        {
            // This reads one byte at offset; data with no byte there fails.
            Status = Utility.ReadUInt8(data, offset);
            offset += 1;
        }
    }
}
