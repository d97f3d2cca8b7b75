namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Send a refresh request to an peer device
    /// </summary>
    public class ScppsScanRefreshSendReq : IEncodable
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        public ScppsScanRefreshSendReq(byte conidx)
        {
            Conidx = conidx;
        }

        /// <summary>
        /// A single byte block; byte alignment never adds padding.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Conidx);
            return block;
        }

    }
}
