namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Requests for the application to confirm value for the value ID.
    /// </summary>
    public class DissValueReqInd
    {
        /// <summary>
        /// Value to read
        /// </summary>
        public byte Value { get; private set; }

        /// <summary>
        /// Single-byte message; the offset advances by 1.
        /// </summary>
        public DissValueReqInd(byte[] data, ref int offset)
        {
            this.Value = Utility.ReadUInt8(data, offset++);
        }
    }

}
