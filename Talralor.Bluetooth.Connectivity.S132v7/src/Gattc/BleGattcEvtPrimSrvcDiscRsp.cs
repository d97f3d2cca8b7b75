using System.Collections.Generic;
using System.Text;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
	/// <summary>
	/// Primary Service Discovery Response Event
	/// 
	/// BLE_GATTC_EVT_PRIM_SRVC_DISC_RSP event is generated when a set of primary services is available
	/// in response to an ATT Read_By_Group_Type_Req.
	/// </summary>
	public class BleGattcEvtPrimSrvcDiscRsp : BleGattcEvtStatus
	{
		/// <summary>
		/// List of services
		/// 
		/// A list of all services returned in this report.
		/// </summary>
		public List<BleGattcService> Services
		{
			get;
			private set;
		}

		/// <summary>
		/// Offset is taken by value, so the base constructor's advance through the status header is
		/// local to this parse.
		/// </summary>
		public BleGattcEvtPrimSrvcDiscRsp(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			// A count of zero yields an empty list and no services are read; each service then
			// reads its UUID and handle range and advances offset past them.
			ushort serviceNumber = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			Services = new List<BleGattcService>(serviceNumber);
			for (int i = 0; i < serviceNumber; i++)
			{
				Services.Add(new BleGattcService(data, ref offset));
			}
		}

		/// <summary>
		/// Header fields always appear; the services part is added only when at least one service
		/// was parsed, joined with " / ".
		/// </summary>
		protected override string GetEventInfo()
		{
			StringBuilder eventInfo = new StringBuilder();
			eventInfo.Append(string.Format("Connection Handle:{0}", ConnectionHandle));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("GATT Status:{0}", GattStatus));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Error Handle:{0}", ErrorHandle));
			if (Services.Count > 0)
			{
				StringBuilder services = new StringBuilder();
				for (int i = 0; i < Services.Count; i++)
				{
					if (i != 0) services.Append(" / ");
					services.Append(Services[i]);
				}
				if (eventInfo.Length > 0)
				{
					eventInfo.Append(", ");
				}
				eventInfo.Append(string.Format("Services:{0}", services.ToString()));
			}
			return eventInfo.ToString();
		}
	}
}
