namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Response to the enable request, with the result of the procedure
    /// </summary>
    public class FindlEnableRsp
    {
        /// <summary>
        /// Status
        /// </summary>
        public byte Status { get; private set; }
        /// <summary>
        /// Immediate Alert Service Attributes to restore
        /// </summary>
        public IasContent Ias { get; private set; }

        public FindlEnableRsp(byte[] data, ref int offset)
        {
            this.Status = Utility.ReadUInt8(data, offset++);
            // Skips padding after the status byte so the Ias content starts on its own alignment
            // boundary.
            offset = ((offset + IasContent.Alignment - 1) / IasContent.Alignment * IasContent.Alignment);
            this.Ias = new IasContent(data, ref offset);
        }
    }
}
