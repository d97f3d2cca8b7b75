namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to the set alert request, with the result of the procedure
    /// </summary>
    public class FindlSetAlertRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }

        public FindlSetAlertRsp(byte[] data, ref int offset)
        {
            // Single status byte.
            this.Status = Utility.ReadUInt8(data, offset++);
        }
    }
}
