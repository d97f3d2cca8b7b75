namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Decode-only indication: Conidx and OpCode, then the union value starting at a multiple of 4,
    /// so two pad bytes are skipped when starting from 0.
    /// </summary>
    public class LansLnCtnlPtReqInd
    {
        /// <summary>
        /// Conidx (Alignment 1)
        /// </summary>
        private byte _conidx;

        /// <summary>
        /// OpCode (Alignment 1)
        /// </summary>
        private byte _opCode;

        /// <summary>
        /// Value (Alignment LansLnCtnlPtReqIndValue.Alignment)
        /// </summary>
        private LansLnCtnlPtReqIndValue _value;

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
        /// OpCode (Alignment 1)
        /// </summary>
        public byte OpCode
        {
            get
            {
                return _opCode;
            }
            private set
            {
                _opCode = value;
            }
        }
        /// <summary>
        /// Value (Alignment LansLnCtnlPtReqIndValue.Alignment)
        /// </summary>
        public LansLnCtnlPtReqIndValue Value
        {
            get
            {
                return _value;
            }
            private set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LansLnCtnlPtReqInd(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset += 1;
            OpCode = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Since Alignment is 4, offset 2 rounds up to 4.
            offset = ((offset + LansLnCtnlPtReqIndValue.Alignment - 1) / LansLnCtnlPtReqIndValue.Alignment) * LansLnCtnlPtReqIndValue.Alignment;
            // The union constructor reads from this offset but leaves it unchanged, so offset
            // still points at the start of Value afterwards.
            Value = new LansLnCtnlPtReqIndValue(data, ref offset);
        }
    }
}
