/*
 * Parses the event raised when an advertising set stops: a reason, the set's handle, a count of
 * completed advertising events, then a presence byte. Advertising data follows only when the
 * presence byte is exactly 1; any other value leaves AdvData null. GetEventInfo prints the reason,
 * handle and count but not the data.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
	public class BleGapEvtAdvSetTerminated : BleGapEvt
	{
		public BleGapEvtAdvSetTerminatedReason Reason
		{
			get;
			private set;
		}
		public byte AdvHandle
		{
			get;
			set;
		}
		public byte NumCompletedAdvEvents
		{
			get;
			set;
		}
		public BleGapAdvData AdvData
		{
			get;
			set;
		}
		public BleGapEvtAdvSetTerminated(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			this.Reason = (BleGapEvtAdvSetTerminatedReason)data[offset++];
			this.AdvHandle = data[offset++];
			this.NumCompletedAdvEvents = data[offset++];
			bool flag = data[offset++] == 1;
			if (flag)
			{
				this.AdvData = new BleGapAdvData(data, ref offset);
				return;
			}
			this.AdvData = null;
		}
		protected override string GetEventInfo()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("Reason:{0}", this.Reason);
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("Adv Handle:{0}", this.AdvHandle);
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.AppendFormat("Num Events:{0}", this.NumCompletedAdvEvents);
			return stringBuilder.ToString();
		}
	}
}
