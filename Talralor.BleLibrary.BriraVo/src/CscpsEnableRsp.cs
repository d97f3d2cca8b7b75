/*
 * Decodes an enable response of two consecutive bytes, Conidx and then Status, with no alignment
 * step.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class CscpsEnableRsp
    {
        public byte Conidx { get; private set; }
        public byte Status { get; private set; }

        public CscpsEnableRsp(byte[] data, ref int offset)
        {
            Conidx = Utility.ReadUInt8(data, offset);
            offset = offset + 1;
            Status = Utility.ReadUInt8(data, offset);
            // The caller's offset ends two bytes past where it started.
            offset = offset + 1;
        }

    }
}
