/*
 * Encodes a connection index byte followed by a stored notification configuration byte, in that
 * order.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Enable requested profile
    /// </summary>
    public class ScppsEnableReq : IEncodable
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Stored Notification configuration
        /// </summary>
        public byte NtfCfg { get; private set; }

        public ScppsEnableReq(byte conidx, byte ntfCfg)
        {
            Conidx = conidx;
            NtfCfg = ntfCfg;
        }

        public DataBlock Encode()
        {
            var block = new DataBlock();
            // Every count is a multiple of sizeof(byte), so this loop and the one before NtfCfg
            // never add padding.
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Conidx);
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(NtfCfg);
            return block;
        }

    }
}
