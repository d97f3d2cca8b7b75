namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Requested alert value by the peer device
    /// </summary>
    public class FindtAlertInd
    {
        /// <summary>
        /// Requested alert level
        /// </summary>
        public byte AlertLvl { get; private set; }
        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Alert level comes first and the connection index second, with no padding between them.
        /// </summary>
        public FindtAlertInd(byte[] data, ref int offset)
        {
            this.AlertLvl = Utility.ReadUInt8(data, offset++);
            this.Conidx = Utility.ReadUInt8(data, offset++);
        }
    }

}
