/*
 * Represents a span of attribute handles as a start value and an end value. It is read from and
 * written to the same four-byte layout of two 16-bit values, start first.
 */
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    public class BleGattcHandleRange
        : IEncodable
    {
        public ushort StartHandle { get; private set; }
        public ushort EndHandle { get; private set; }

        public BleGattcHandleRange(ushort startHandle, ushort endHandle)
        {
            StartHandle = startHandle;
            EndHandle = endHandle;
        }

        /// <summary>
        /// Reads both values little-endian and moves the caller's offset by four. No ordering
        /// between start and end is checked.
        /// </summary>
        public BleGattcHandleRange(byte[] data, ref int offset)
        {
            StartHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            EndHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
        }

        public DataBlock Encode()
        {
            return new DataBlock()
            {
                StartHandle,
                EndHandle
            };
        }
    }
}
