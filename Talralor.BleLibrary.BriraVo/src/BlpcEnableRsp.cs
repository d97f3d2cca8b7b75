/*
 * Reads a status byte and then a BpsContent from a received buffer, rounding the offset up to
 * BpsContent.Alignment between the two.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpcEnableRsp
    {
        byte status;
        public byte Status { get { return status; } private set { status = value; } }
        BpsContent bps;
        public BpsContent Bps { get { return bps; } private set { bps = value; } }
        public BlpcEnableRsp(byte[] data,ref int offset)
        {
             Status = Utility.ReadUInt8(data,offset++);
            // Rounds up to the next multiple. For example, offset 1 with alignment 4 gives
            // (1+3)/4*4 = 4, and an offset that is already aligned stays the same.
            offset = ((offset + (BpsContent.Alignment) - 1) / (BpsContent.Alignment)) * (BpsContent.Alignment);
            Bps = new BpsContent(data,ref offset);
        }
    }
}
