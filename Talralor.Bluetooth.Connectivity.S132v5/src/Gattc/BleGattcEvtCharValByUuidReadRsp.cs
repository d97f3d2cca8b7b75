/*
 * Decodes a read-by-UUID response: after the status header come a count and a shared value length,
 * then that many handle-value entries.
 */
using System.Collections.Generic;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
    public class BleGattcEvtCharValByUuidReadRsp : BleGattcEvtStatus
    {
        public List<BleGattcHandleValue> HandleValues { get; private set; }
        public ushort ValueLength { get; private set; }

        public BleGattcEvtCharValByUuidReadRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            var handleValueInfoCount = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            ValueLength = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            HandleValues = new List<BleGattcHandleValue>(handleValueInfoCount);
            for (var i = 0; i < handleValueInfoCount; i++)
            {
                // Every entry is given the same ValueLength read once above.
                HandleValues.Add(new BleGattcHandleValue(data, ref offset, ValueLength));
            }
        }
    }
}
