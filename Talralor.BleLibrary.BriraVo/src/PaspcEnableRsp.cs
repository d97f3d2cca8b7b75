namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Decode-only response: a Status byte, then PaspcPassContent starting at its alignment,
    /// matching the layout PaspcEnableReq encodes.
    /// </summary>
    public class PaspcEnableRsp
    {
        /// <summary>
        /// Status (Alignment 1)
        /// </summary>
        private byte _status;

        /// <summary>
        /// Pass (Alignment PaspcPassContent.Alignment)
        /// </summary>
        private PaspcPassContent _pass;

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
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public PaspcEnableRsp(byte[] data, ref int offset)
        {
            Status = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Offset 1 is rounded up to the content's alignment, which skips the pad bytes written
            // by the encoder.
            offset = ((offset + PaspcPassContent.Alignment - 1) / PaspcPassContent.Alignment) * PaspcPassContent.Alignment;
            // Nested decoders advance offset, so afterwards it points past Pass.
            Pass = new PaspcPassContent(data, ref offset);
        }
    }
}
