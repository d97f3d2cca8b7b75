/*
 * Event that reports a single-byte Count read after the base connection event fields, with a
 * summary string of the connection handle and the count.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsEvtHvnTxComplete : BleGattsEvt
	{
		#region Members
		private byte count;
		#endregion

		#region Properties
		public byte Count
		{
			get { return this.count; }
			private set { this.count = value; }
		}
		#endregion

		#region Constructors
		public BleGattsEvtHvnTxComplete(BleEventId eventId, byte[] data, int offset)
			: base(eventId, data, ref offset)
		{
			// Count is one unsigned byte, so it ranges from 0 to 255.
			Count = data[offset++];
		}
		#endregion
		#region Protected methods

		/// <summary>
		/// Produces text such as "Connection Handle:0, Count:2".
		/// </summary>
		protected override string GetEventInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);

			if (sb.Length > 0)
			{
				sb.Append(", ");
			}

			sb.AppendFormat("Count:{0}", Count);
			return sb.ToString();
		}
		#endregion
	}
}
