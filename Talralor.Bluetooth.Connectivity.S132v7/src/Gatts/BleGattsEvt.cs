namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	/// <summary>
	/// Base for GATT server events; the base constructor decodes the common connection header and
	/// advances offset.
	/// </summary>
	public class BleGattsEvt : BleConnEvt
	{
		#region constructor
		public BleGattsEvt(BleEventId eventId, byte[] data, ref int offset) : base(eventId, data, ref offset) { }
		#endregion
	}
}
