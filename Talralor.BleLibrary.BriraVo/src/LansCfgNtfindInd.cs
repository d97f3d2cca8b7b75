namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Decode-only message. The layout is Conidx at 0, CharCode at 1, and NtfCfg at 2 as a
    /// little-endian ushort, 4 bytes in all.
    /// </summary>
    public class LansCfgNtfindInd
    {
        /// <summary>
        /// Conidx (Alignment 1)
        /// </summary>
        private byte _conidx;

        /// <summary>
        /// CharCode (Alignment 1)
        /// </summary>
        private byte _charCode;

        /// <summary>
        /// NtfCfg (Alignment 2)
        /// </summary>
        private ushort _ntfCfg;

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
        /// CharCode (Alignment 1)
        /// </summary>
        public byte CharCode
        {
            get
            {
                return _charCode;
            }
            private set
            {
                _charCode = value;
            }
        }
        /// <summary>
        /// NtfCfg (Alignment 2)
        /// </summary>
        public ushort NtfCfg
        {
            get
            {
                return _ntfCfg;
            }
            private set
            {
                _ntfCfg = value;
            }
        }

        /// <summary>
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LansCfgNtfindInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset += 1;
            CharCode = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Rounds up to an even offset for the 2-byte field. Starting at 0 the offset is
            // already 2, so nothing is skipped, but a caller starting at an odd offset gets one
            // pad byte skipped.
            offset = ((offset + 2 - 1) / 2) * 2;
            NtfCfg = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
}
