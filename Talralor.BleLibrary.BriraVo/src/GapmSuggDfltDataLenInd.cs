/*
 * Parses an indication holding two 16-bit little-endian values from a byte array. It rounds the
 * offset up to even before each read and advances the caller's offset past what it read.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapmSuggDfltDataLenInd
    {
        public ushort SuggtedMaxTxOctets { get; private set; }
        public ushort SuggtedMaxTxTime { get; private set; }

        public GapmSuggDfltDataLenInd(byte[] data, ref int offset)
        {
            // For example, offset 5 becomes (5 + 1) / 2 * 2 = 6, while offset 6 stays 6.
            offset = (offset + 1) / 2 * 2; //Align(2)
            SuggtedMaxTxOctets = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            offset = (offset + 1) / 2 * 2; //Align(2)
            SuggtedMaxTxTime = Utility.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }
    }
}
