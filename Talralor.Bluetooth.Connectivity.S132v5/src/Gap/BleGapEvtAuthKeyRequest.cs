/*
 * Decodes an authentication key request event, reading the key type from the byte after the base
 * event data.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEvtAuthKeyRequest : BleGapEvt
    {
        public BleGapAuthKeyType KeyType { get; private set; }

        public BleGapEvtAuthKeyRequest(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            KeyType = (BleGapAuthKeyType)data[offset++];
        }
    }
}
