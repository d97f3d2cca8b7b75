using System;
using System.Text;

namespace Talralor.Bluetooth.Hci
{
	/// <summary>
	/// Represents a basic event received from the Bluetooth-Device. <see cref="BleEventId"/> is used as identifier.
	/// </summary>
	public class BleEvent
	{
		public BleEventId EventId { get; private set; }
		
		#region LifeCycle

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="eventCode">The event-code.</param>
		internal BleEvent(BleEventId eventCode)
		{
			EventId = eventCode;
		}

		#endregion

		/// <summary>
		/// Subclasses override this to add detail. Null means there is no detail, and ToString then
		/// prints only the event id.
		/// </summary>
		protected virtual string GetEventInfo()
		{
			return null;
		}

		public override string ToString()
		{
			string eventInfo = GetEventInfo();
				
			var ret = new StringBuilder();
			if(eventInfo!=null)
			{
				// Extra info is trimmed and shown in parentheses after the event id.
				ret.AppendFormat("{0} ({1})", EventId, eventInfo.Trim());
			}
			else
			{
				ret.AppendFormat("{0}", EventId);
			}
			return ret.ToString();
		}
	}	
}
