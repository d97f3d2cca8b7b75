namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Decode-only response of two single bytes, Conidx then Status. The offset is advanced by 2 so
    /// the caller can keep reading after it.
    /// </summary>
    public class LansEnableRsp
    {
        /// <summary>
        /// Conidx (Alignment 1)
        /// </summary>
        private byte _conidx;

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
        public LansEnableRsp(byte[] data, ref int offset)
        {
            // Utility.ReadUInt8 reads at offset. If the data is shorter than 2 bytes from offset,
            // this fails rather than returning a default.
            Conidx = Utility.ReadUInt8(data, offset);
            offset += 1;
            Status = Utility.ReadUInt8(data, offset);
            offset += 1;
        }
    }
}
