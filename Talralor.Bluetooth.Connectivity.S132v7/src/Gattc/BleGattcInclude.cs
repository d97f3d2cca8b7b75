/*
 * Reads an include entry: a 16-bit handle, then the included service's UUID and handle range,
 * parsed from the same offset. The offset ends past all of them.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    public class BleGattcInclude
    {
        public ushort Handle { get; private set; }
        public BleGattcService IncludedService { get; private set; }

        public BleGattcInclude(byte[] data, ref int offset)
        {
            Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            IncludedService = new BleGattcService(data, ref offset);
        }
    }
}
