namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Request to enable profile in Operation Creation.
    /// </summary>
    public class FindlEnableReq : IEncodable
    {
        /// <summary>
        /// Connection type
        /// </summary>
        public byte ConType { get; private set; }
        /// <summary>
        /// Immediate Alert Service Attributes to restore
        /// </summary>
        public IasContent Ias { get; private set; }

        /// <param name="conType">Connection type</param>
        /// <param name="ias">Immediate Alert Service Attributes to restore</param>
        public FindlEnableReq(byte conType, IasContent ias)
        {
            this.ConType = conType;
            this.Ias = ias;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// </summary>
        public DataBlock Encode()
        {
            // Layout: the connection type byte, padding up to IasContent alignment, then the
            // encoded Ias content.
            var data = new DataBlock();
            while (data.Count % 1 != 0) {
                data.Add((byte)0);
            }
            data.Add(this.ConType);
            // Must match the alignment that FindlEnableRsp uses when reading IasContent.
            while (data.Count % IasContent.Alignment != 0) {
                data.Add((byte)0);
            }
            data.Add(this.Ias.Encode());
            return data;
        }
    }
}
