/*
 * Decodes a peer info request: a one-byte operation, a 16-bit handle and a device info value, each
 * placed at its alignment.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// This event is sent when a peer device sends an info request
    /// </summary>
    public class GapcPeerAttInfoInd
    {
        public GapcOperation Req { get; private set; }
        public ushort Handle { get; private set; }
        public GapcDevInfoVal Info { get; private set; }


        public GapcPeerAttInfoInd(byte[] data, ref int offset)
        {
            Req = (GapcOperation)Utility.ReadUInt8( data, offset++);
            // One pad byte follows Req when Req sits at an even offset, so Req at 0 puts the
            // handle at 2.
            offset = (offset + 1) / 2 * 2;
            Handle = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            // Skips pad bytes so the info value starts on its own alignment boundary.
            offset = (offset + GapcDevInfoVal.Alignment - 1) / GapcDevInfoVal.Alignment * GapcDevInfoVal.Alignment;
            Info = new GapcDevInfoVal(data, ref offset);
        }
    }
}
