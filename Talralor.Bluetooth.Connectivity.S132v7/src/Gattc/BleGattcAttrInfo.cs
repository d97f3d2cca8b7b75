using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// One discovered attribute: its handle, followed by a UUID in the given format.
    /// </summary>
    public class BleGattcAttrInfo
    {
        public ushort Handle { get; private set; }
        public BleUuid Uuid { get; private set; }

        public BleGattcAttrInfo(byte[] data, ref int offset, BleGattcAttrInfoFormat format)
        {
            Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            switch (format)
            {
                case BleGattcAttrInfoFormat.Format16Bit :
                    Uuid = new BleUuid(data, ref offset);
                    break;
                case BleGattcAttrInfoFormat.Format128Bit:
                    // Only the 16-bit format is decoded; the 128-bit format throws, which aborts
                    // the whole discovery response.
                    throw new NotImplementedException("Support of the 128Bit UUID's not implemented");
                default:
                    throw new ArgumentOutOfRangeException("format", format, null);
            }
            
        }
    }
}
