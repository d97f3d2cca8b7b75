/*
 * Parses an authentication key request event by reading the requested key type from the single
 * byte after the base event fields.
 */
namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapEvtAuthKeyRequest : BleGapEvt
	{
		public BleGapAuthKeyType KeyType
		{
			get;
			private set;
		}
		public BleGapEvtAuthKeyRequest(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			this.KeyType = (BleGapAuthKeyType)data[offset++];
		}
	}
}
