/*
 * Reads a connection index byte, a CharCode byte and a little-endian ushort CfgVal from a received
 * buffer, moving the caller's offset past all three.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    public class BlpsCfgIndntfInd
    {
        byte conidx;
        public byte Conidx { get { return conidx; } private set { conidx = value; } }
        byte charCode;
        public byte CharCode { get { return charCode; } private set { charCode = value; } }
        ushort cfgVal;
        public ushort CfgVal { get { return cfgVal; } private set { cfgVal = value; } }
        public BlpsCfgIndntfInd(byte[] data,ref int offset)
        {
             Conidx = Utility.ReadUInt8(data,offset++);
             CharCode = Utility.ReadUInt8(data,offset++);
            // This alignment uses the absolute index in data. Starting at 1, the two bytes end at
            // index 3, so CfgVal is read at 4 and offset ends at 6. Starting at 0 needs no
            // padding.
            offset = ((offset + (2) - 1) / (2)) * (2);
             CfgVal = Utility.ReadUInt16LittleEndian(data,offset);
            offset += 2;
        }
    }
}
