using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Discovered descriptor, decoded as a handle followed by its UUID.
    /// </summary>
    public class BleGattcDesc
    {
        public ushort Handle { get; private set; }
        public BleUuid Uuid { get; private set; }

        public BleGattcDesc(byte[] data, ref int offset)
        {
            Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Uuid = new BleUuid(data, ref offset);
        }

        public override string ToString()
        {
            return string.Format("UUID:{0} Handle Value: {1}", Uuid, Handle);
        }
    }
}
