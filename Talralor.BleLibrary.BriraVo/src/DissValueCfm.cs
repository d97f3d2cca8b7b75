namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to the received DISS_VALUE_REQ_IND carrying the requested
    /// value.
    /// </summary>
    public class DissValueCfm
    {
        /// <summary>
        /// Requested information exchange characteristic
        /// </summary>
        public byte Value { get; private set; }
        /// <summary>
        /// Length
        /// </summary>
        public byte Length { get; private set; }
        /// <summary>
        /// Characteristic value
        /// </summary>
        public ByteArray Data { get; private set; }

        /// <summary>
        /// Value and length are single bytes; the value array is aligned before it is read.
        /// </summary>
        public DissValueCfm(byte[] data, ref int offset)
        {
            this.Value = Utility.ReadUInt8(data, offset++);
            this.Length = Utility.ReadUInt8(data, offset++);
            // Skips the pad bytes that the sender inserts after the two header bytes.
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment * ByteArray.Alignment);
            this.Data = new ByteArray(data, ref offset);
        }
    }
}
