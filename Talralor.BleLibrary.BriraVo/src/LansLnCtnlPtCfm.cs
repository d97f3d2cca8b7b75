namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Decode-only confirmation with three header bytes, Conidx, OpCode and Status, followed by a
    /// union value aligned to LansLnCtnlPtCfmValue.Alignment.
    /// </summary>
    public class LansLnCtnlPtCfm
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
        /// Status (Alignment 1)
        /// </summary>
        private byte _status;

        /// <summary>
        /// Value (Alignment LansLnCtnlPtCfmValue.Alignment)
        /// </summary>
        private LansLnCtnlPtCfmValue _value;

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
        /// Value (Alignment LansLnCtnlPtCfmValue.Alignment)
        /// </summary>
        public LansLnCtnlPtCfmValue Value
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
        public LansLnCtnlPtCfm(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset += 1;
            OpCode = Utility.ReadUInt8(data, offset);
            offset += 1;
            Status = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Since Alignment is 2, offset 3 rounds up to 4 here. This skips the pad byte that
            // sits between Status and the union.
            offset = ((offset + LansLnCtnlPtCfmValue.Alignment - 1) / LansLnCtnlPtCfmValue.Alignment) * LansLnCtnlPtCfmValue.Alignment;
            // The union constructor does not advance offset, so the caller's offset stays at the
            // start of Value.
            Value = new LansLnCtnlPtCfmValue(data, ref offset);
        }
    }
}
