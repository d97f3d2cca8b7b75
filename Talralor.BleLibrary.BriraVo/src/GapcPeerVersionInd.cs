/*
 * Decodes two 16-bit values, Compid and LmpSubvers, followed by the one-byte LmpVers, from a
 * little-endian buffer at the caller's offset.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent after requesting the peer device controller version
    /// </summary>
    public class GapcPeerVersionInd
    {
        public ushort Compid { get; private set; }
        public ushort LmpSubvers { get; private set; }
        public byte LmpVers { get; private set; }


        public GapcPeerVersionInd(byte[] data, ref int offset)
        {
            offset = (offset + 1) / 2 * 2;
            Compid = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            LmpSubvers = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            // The byte needs no alignment, so from offset 0 the fields occupy bytes 0-1, 2-3 and
            // 4, leaving the offset at 5.
            LmpVers = Utility.ReadUInt8( data, offset++);
        }
    }
}
