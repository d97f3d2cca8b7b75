/*
 * Packs attribute permissions and options into one 16-bit value. The name permission takes bits
 * 0–2 and the appearance permission bits 3–5. The two feature flags take bits 6 and 7, and debug
 * mode takes bit 15. The packed value is encoded as is.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmAttCfgFlag : IEncodable
    {
        public static int Alignment
        {
            get
            {
                return 2;
            }
        }

        public ushort Data { get; private set; }

        public GapmAttCfgFlag(GapmWriteAttPerm namePermission, GapmWriteAttPerm appearancePermission, bool preferredConnectionParameters, bool serviceChange, bool debugMode)
        {
            // Masking with 0x7 keeps only the low three bits, so a permission value of 9
            // contributes 1.
            this.Data = (ushort)((ushort)namePermission & 0x7);
            this.Data = (ushort)(this.Data + (((ushort)appearancePermission & 0x7) << 3));
            this.Data = (ushort)(this.Data + (preferredConnectionParameters ? (1 << 6) : 0));
            this.Data = (ushort)(this.Data + (serviceChange ? (1 << 7) : 0));
            // The fields use bits that do not overlap, so adding them gives the same result as
            // OR-ing them.
            this.Data = (ushort)(this.Data + (debugMode ? (1 << 15) : 0));
        }
        
        public DataBlock Encode()
        {
            return new DataBlock
                       {
                           this.Data
                       };
        }
    }
}
