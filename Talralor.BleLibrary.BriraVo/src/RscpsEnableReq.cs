namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Profile client role task add command.
    /// </summary>
    public class RscpsEnableReq : IEncodable
    {

        /// <summary>
        /// Connection index
        /// </summary>
        public ushort Conidx { get; private set; }

        /// <summary>
        /// RSC Measurement Notification Configuration - @see prf_cli_ntf_ind
        /// </summary>
        public ushort RscMeasNtfCfg { get; private set; }

        /// <summary>
        /// SC Control Point Notification Configuration - @see prf_cli_ind_ind
        /// </summary>
        public ushort ScCtnlPtNtfCfg { get; private set; }

        public RscpsEnableReq(ushort conidx, ushort rscMeasNtfCfg, ushort scCtnlPtNtfCfg)
        {
            Conidx = conidx;
            RscMeasNtfCfg = rscMeasNtfCfg;
            ScCtnlPtNtfCfg = scCtnlPtNtfCfg;
        }

        /// <summary>
        /// Packs three 16-bit fields into six bytes, each written at an even offset.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            // Every field here is two bytes, so the block length stays even and no padding byte is
            // ever added.
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(Conidx);
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(RscMeasNtfCfg);
            while (block.Count % sizeof(ushort) != 0)
            {
                block.Add((byte)0);
            }
            block.Add(ScCtnlPtNtfCfg);
            return block;
        }

    }
}
