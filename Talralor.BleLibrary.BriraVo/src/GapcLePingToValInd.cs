/*
 * Decodes a 16-bit timeout event from a byte buffer and moves the caller's offset past it.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Authenticated Payload Timeout expired
    /// </summary>
    public class GapcLePingToValInd
    {
        public ushort Timeout { get; private set; }


        public GapcLePingToValInd(byte[] data, ref int offset)
        {
            // Rounds the offset up to even: 3 becomes 4, and 4 stays 4.
            offset = (offset + 1) / 2 * 2;
            Timeout = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
        }
    }
}
