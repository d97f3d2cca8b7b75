namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Enable requested profile client role task.
    /// </summary>
    public class ScppcEnableReq : IEncodable
    {

        /// <summary>
        /// Connection type
        /// - PRF_CON_DISCOVERY: discovery
        /// - PRF_CON_NORMAL: normal connection
        /// </summary>
        public byte ConType { get; private set; }

        /// <summary>
        /// Existing handle values SCPS that will be set read or write accordingly
        /// </summary>
        public ScpsContent Scps { get; private set; }

        public ScppcEnableReq(byte conType, ScpsContent scps)
        {
            ConType = conType;
            Scps = scps;
        }

        /// <summary>
        /// Writes ConType, then pads the block to the content's alignment before appending the
        /// encoded content.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(ConType);
            // Padding here depends on ScpsContent.Alignment; with an alignment of two, one zero
            // byte follows ConType.
            while (block.Count % ScpsContent.Alignment != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Scps.Encode());
            return block;
        }

    }
}
