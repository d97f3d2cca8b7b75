/*
 * Reads a 16-bit handle, then a value whose length the caller supplies because the length is not
 * stored in the buffer. The offset then moves past both. A length of 0 gives an empty Value.
 */
using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    public class BleGattcHandleValue
    {
        public ushort Handle { get; private set; }
        public byte[] Value { get; private set; }

        public BleGattcHandleValue(byte[] data, ref int offset, int valueLength)
        {
            Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            Value = new byte[valueLength];
            Array.Copy(data, offset, Value, 0, valueLength);

            offset += valueLength;
        }
    }
}
