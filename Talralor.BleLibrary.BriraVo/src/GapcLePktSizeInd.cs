/*
 * Decodes four 16-bit packet size and time limits, TX before RX, from a little-endian buffer. It
 * advances the caller's shared offset so the next field or structure starts where this one ended.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class GapcLePktSizeInd
    {
        public ushort MaxTxOctets { get; private set; }
        public ushort MaxTxTime { get; private set; }
        public ushort MaxRxOctets { get; private set; }
        public ushort MaxRxTime { get; private set; }


        public GapcLePktSizeInd(byte[] data, ref int offset)
        {
            // Before each field the offset is rounded up to an even boundary, e.g. 5 becomes 6
            // while 6 stays 6.
            offset = (offset + 1) / 2 * 2;
            MaxTxOctets = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MaxTxTime = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MaxRxOctets = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
            offset = (offset + 1) / 2 * 2;
            MaxRxTime = Utility.ReadUInt16LittleEndian( data, offset);
            offset = offset + 2;
        }
    }
}
