using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Read response for multiple values; the values come back as one block joined end to end, with
    /// no split per value.
    /// </summary>
    public class BleGattcEvtCharValsReadRsp : BleGattcEvtStatus
    {
        public byte[] Values { get; private set; }

        public BleGattcEvtCharValsReadRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            var length = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            Values = new byte[length];
            System.Array.Copy(data, offset, Values, 0, length);
            offset += length;
        }
    }
}
