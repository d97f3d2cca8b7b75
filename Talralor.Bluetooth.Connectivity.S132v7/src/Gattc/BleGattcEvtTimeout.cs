using System.Text;

using Talralor.Bluetooth.Connectivity.S132v7.Gatt;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
	/// <summary>
	/// Timeout Event
	/// 
	/// BLE_GATTC_EVT_TIMEOUT event is generated when a GATT client timeout has occurred on a connection.
	/// After a GATT client timeout has occurred, no further ATT procedures are possible and the application should disconnect.
	/// </summary>
	public class BleGattcEvtTimeout : BleGattcEvt
	{
		/// <summary>
		/// Timeout source
		/// </summary>
		public BleGattTimeoutSrc Source
		{
			get;
			private set;
		}

		/// <summary>
		/// The timeout event carries no status fields, so it derives straight from BleGattcEvt.
		/// </summary>
		public BleGattcEvtTimeout(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			// The source is a single byte cast directly to the enum; no validation is applied.
			Source = (BleGattTimeoutSrc)data[offset++];
		}

		protected override string GetEventInfo()
		{
			StringBuilder eventInfo = new StringBuilder();
			eventInfo.Append(string.Format("Connection Handle:{0}", ConnectionHandle));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Source:{0}", Source));
			return eventInfo.ToString();
		}
	}
}
