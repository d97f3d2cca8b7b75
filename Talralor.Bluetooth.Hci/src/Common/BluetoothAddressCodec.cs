using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Encoding and decoding of Bluetooth addresses (address type followed by the address).
    /// </summary>
    internal static class BluetoothAddressCodec
    {
        /// <summary>
        /// Writes seven bytes: a type byte (0x00 public, 0x01 otherwise) followed by the address in
        /// little-endian order.
        /// </summary>
        public static DataBlock Encode(this BluetoothAddress address)
        {
            return new DataBlock() { (byte)(address.IsPublic ? 0x00 : 0x01), address.GetAddress(Endianness.LittleEndian) };
        }

        public static BluetoothAddress Decode(byte[] data, ref int offset)
        {
            // Offset 7 covers the type byte plus six address bytes; Encode produces the same
            // layout.
            BluetoothAddress address = new BluetoothAddress(data[offset] == 0x00, data, offset + 1, Endianness.LittleEndian);
            offset += 7;
            return address;
        }
    }
}
