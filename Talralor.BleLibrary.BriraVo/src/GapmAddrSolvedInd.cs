/*
 * Decodes a device address followed by a security key. Before each type's decoder runs, the offset
 * is rounded up to that type's alignment, and the decoder then advances it further.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmAddrSolvedInd
    {
        public BdAddr Addr { get; private set; }

        public GapSecKey Irk { get; private set; }

        public GapmAddrSolvedInd(byte[] data, ref int offset)
        {
            offset = ((offset + BdAddr.Alignment - 1) / BdAddr.Alignment) * BdAddr.Alignment;
            this.Addr = new BdAddr(data, ref offset);

            // The key's position depends on where the address decoder leaves the offset.
            offset = ((offset + GapSecKey.Alignment - 1) / GapSecKey.Alignment) * GapSecKey.Alignment;
            this.Irk = new GapSecKey(data, ref offset);
        }
    }
}
