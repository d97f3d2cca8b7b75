namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Indication -&gt; Bond Complete / Bond Status / Bond Information
    /// </summary>
    public class GapcBondInd
    {
        /// <summary>
        /// Bond operation
        /// </summary>
        public GapcBond Info { get; private set; }
        /// <summary>
        /// Status information
        /// </summary>
        public GapcBondData Data { get; private set; }

        public GapcBondInd(byte[] data, ref int offset)
        {
            // The bond operation byte says which union member applies, but all members are decoded
            // anyway.
            this.Info = (GapcBond)Utility.ReadUInt8(data, offset++);
            // Pads from the single info byte up to the 2-byte union alignment; an offset of 1
            // becomes 2.
            offset = (offset + GapcBondData.Alignment - 1) / GapcBondData.Alignment * GapcBondData.Alignment;
            this.Data = new GapcBondData(data, ref offset);
        }
    }
}
