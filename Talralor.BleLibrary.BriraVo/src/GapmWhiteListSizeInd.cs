/*
 * Parses a one-byte size from the array at offset and moves the caller's offset forward by one.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmWhiteListSizeInd
    {
        public byte Size { get; private set; }

        public GapmWhiteListSizeInd(byte[] data, ref int offset)
        {
            Size = Utility.ReadUInt8(data, offset++);
        }
    }
}
