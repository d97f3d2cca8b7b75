/*
 * Forwards the event id, buffer and offset unchanged to the BleConnEvt constructor.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEvt : BleConnEvt
    {
        public BleGapEvt(BleEventId eventId, byte[] data, ref int offset)
            : base(eventId, data, ref offset)
        {

        }
    }
}
