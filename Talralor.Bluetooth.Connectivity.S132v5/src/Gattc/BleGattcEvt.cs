/*
 * GATT client event type that adds nothing to the connection event base decoding.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
    public class BleGattcEvt : BleConnEvt
    {
        public BleGattcEvt(BleEventId eventId, byte[] data, ref int offset) : base(eventId, data, ref offset)
        {
        }
    }
}
