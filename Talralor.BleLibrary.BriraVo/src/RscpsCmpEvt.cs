namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Confirmation
    ///	       most likely error code for confirmation is: see ble_client_report_notify_t
    ///	   - PRF_ERR_OK: The profile task has correctly been enabled
    ///	   - PRF_ERR_INVALID_PARAM: Invalid parameters provided.
    ///	   - PRF_ERR_INEXISTENT_HDL: No provided handle could be found in peer device
    /// </summary>
    public class RscpsCmpEvt : IEncodable
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public byte Conidx { get; private set; }

        /// <summary>
        /// Requested operation
        /// </summary>
        public byte Operation { get; private set; }

        /// <summary>
        /// Operation status
        /// </summary>
        public byte Status { get; private set; }

        public RscpsCmpEvt(byte conidx, byte operation, byte status)
        {
            Conidx = conidx;
            Operation = operation;
            Status = status;
        }

        /// <summary>
        /// Packs the three one-byte fields back to back into three bytes.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // Byte alignment is always met, so these loops never add padding and the block holds
            // exactly Conidx, Operation, Status.
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Conidx);
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Operation);
            while (block.Count % sizeof(byte) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Status);
            return block;
        }

    }
}
