/*
 * Groups GAP events under BleConnEvt, passing the event id, buffer and offset unchanged to that
 * base constructor and adding nothing of its own.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapEvt : BleConnEvt
	{
		public BleGapEvt(BleEventId eventId, byte[] data, ref int offset) : base(eventId, data, ref offset)
		{
		}
	}
}
