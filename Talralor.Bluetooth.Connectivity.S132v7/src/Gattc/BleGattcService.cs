/*
 * Reads a service description from a buffer as a UUID followed by its handle range, with the
 * shared offset advancing through both. ToString formats them as one line of text.
 */
using System;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    public class BleGattcService
    {
        public BleUuid Uuid { get; private set; }
        public BleGattcHandleRange HandleRange { get; private set; }

        public BleGattcService(byte[] data, ref int offset)
        {
            Uuid = new BleUuid(data, ref offset);
            HandleRange = new BleGattcHandleRange(data, ref offset);
        }

        public override string ToString()
        {
            return String.Format("UUID:0x{0:X4} Handle: {1}-{2}", Uuid, HandleRange.StartHandle, HandleRange.EndHandle);
        }
    }
}
