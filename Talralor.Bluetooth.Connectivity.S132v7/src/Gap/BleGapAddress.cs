/*
 * Reads, builds and writes a GAP device address in a 7-byte layout. The first byte holds the
 * address type in bits 1 to 7 and the IdPeer flag in bit 0, and six address bytes in little-endian
 * order follow it. The internal buffer constructor and TryRead parse this layout from a shared
 * buffer and move the caller's offset past all 7 bytes. Encode writes the same layout back.
 */
using System;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapAddress : BluetoothAddress, IEncodable
    {
        /// <summary>
        /// Only the buffer constructor sets this from data; every other constructor leaves it
        /// false, including the one TryRead uses.
        /// </summary>
        public bool IdPeer { get; private set; }

        public BleGapAddress(BluetoothAddressType type, byte[] address, Endianness endianness = Endianness.Little)
            : base(type, address, endianness)
        {
            IdPeer = false;
        }

        public BleGapAddress(bool isPublic, byte[] address, Endianness endianness = Endianness.Little)
            : base(isPublic, address, endianness)
        {
            IdPeer = false;
        }

        public BleGapAddress(BluetoothAddress address)
            : base(address.IsPublic, address.GetAddress(Endianness.Little), Endianness.Little)
        {
            IdPeer = false;
        }

        /// <summary>
        /// Example: a header byte of 0x03 gives address type 1 and IdPeer true, and the offset then
        /// moves past the header and the six address bytes.
        /// </summary>
        internal BleGapAddress(byte[] data, ref int offset)
            : base((BluetoothAddressType)((data[offset] >> 1) & 0x7F), data, offset + 1, Endianness.Little)
        {
            IdPeer = (data[offset] & 0x01) != 0;
            offset += 7;
        }

        /// <summary>
        /// Checks the type and the six bytes with BluetoothAddress.IsValid before building
        /// anything. On failure, address is null and offset is left unchanged.
        /// </summary>
        internal static bool TryRead(byte[] data, ref int offset, out BleGapAddress address)
        {
            BluetoothAddressType addressType = (BluetoothAddressType)((data[offset] >> 1) & 0x7F);

            byte[] addr = GetAddressFromBuffer(data, offset);

            if (BluetoothAddress.IsValid(addressType, addr, Endianness.Little))
            {
                address = new BleGapAddress(addressType, addr, Endianness.Little);
                offset += 7;

                return true;
            }

            address = null;

            return false;
        }

        private static byte[] GetAddressFromBuffer(byte[] data, int offset)
        {
            byte[] address = new byte[6];
            Array.Copy(data, offset + 1, address, 0, 6);
            return address;
        }

        /// <summary>
        /// IdPeer plays no part in equality or in the hash, since both are left to the base
        /// address.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj as BluetoothAddress);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public DataBlock Encode()
        {
            return new DataBlock()
            {
                (byte)(((byte)Type << 1) | (IdPeer ? 1 : 0)),
                GetAddress(Endianness.Little)
            };
        }
    }
}
