namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to the enable request, with the result of the procedure
    /// </summary>
    public class DissSetValueRsp
    {
        /// <summary>
        /// Value to set
        /// </summary>
        public byte Value { get; private set; }
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }

        /// <summary>
        /// Two consecutive bytes with no padding; the offset advances by 2.
        /// </summary>
        public DissSetValueRsp(byte[] data, ref int offset)
        {
            this.Value = Utility.ReadUInt8(data, offset++);
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
