/*
 * Decodes one device address after rounding the offset up to its alignment, and the address
 * decoder then advances the offset past it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmDevBdaddrInd
    {
        public GapBdaddr Addr { get; private set; }

        public GapmDevBdaddrInd(byte[] data, ref int offset)
        {
            offset = ((offset + GapBdaddr.Alignment - 1) / GapBdaddr.Alignment) * GapBdaddr.Alignment;
            this.Addr = new GapBdaddr(data, ref offset);
        }
    }
}
