using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Discovered characteristic, decoded in order: UUID, properties, extended flag, declaration
    /// handle, value handle.
    /// </summary>
    public class BleGattcChar
    {
        public BleUuid Uuid { get; private set; }
        public BleGattCharProps CharProps { get; private set; }
        public bool CharExtProps { get; private set; }
        public ushort HandleDeclaration { get; private set; }
        public ushort HandleValue { get; private set;}

        public BleGattcChar(byte[] data, ref int offset)
        {
            Uuid = new BleUuid(data, ref offset);
            CharProps = new BleGattCharProps(data, ref offset);
            // Only bit 0 of this byte counts as the extended properties flag.
            CharExtProps = (data[offset++] & 0x01) != 0;
            HandleDeclaration = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            HandleValue = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        public override string ToString()
        {
            return string.Format("UUID:{0} Handle Value: {1} Props:{2}", Uuid, HandleValue, CharProps);
        }
    }
}
