using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
	/// <summary>
	/// Write Command Tx Complete Event
	///
	/// BLE_GATTC_EVT_WRITE_CMD_TX_COMPLETE event is generated when one or several Write Commands have been transmitted.
	/// </summary>
	public class BleGattcEvtWriteCmdTxComplete : BleGattcEvt
	{
		/// <summary>
		/// Number of transmitted Write Command packets.
		/// </summary>
		public byte Count { get; private set; }

		public BleGattcEvtWriteCmdTxComplete(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			// Count is one byte, so at most 255 transmitted packets are reported per event.
			Count = data[offset++];
		}

		protected override string GetEventInfo()
		{
			StringBuilder eventInfo = new StringBuilder();
			eventInfo.Append(string.Format("Connection Handle:{0}", ConnectionHandle));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Count:{0}", Count));
			return eventInfo.ToString();
		}
	}
}
