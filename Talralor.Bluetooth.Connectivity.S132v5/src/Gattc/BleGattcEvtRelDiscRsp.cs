using System.Collections.Generic;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Relationship Discovery Response Event
	/// 
	/// BLE_GATTC_EVT_REL_DISC_RSP event is generated when a set of relationships is available in response to an ATT Find_Info_Req.
	/// </summary>
	public class BleGattcEvtRelDiscRsp : BleGattcEvtStatus
	{
		/// <summary>
		/// List of includes.
		/// 
		/// A list of includes returned in this report.
		/// </summary>
		public List<BleGattcInclude> Includes
		{
			get;
			private set;
		}

		public BleGattcEvtRelDiscRsp(BleEventId eventId, byte[] data, int offset)
			: base(eventId, data, ref offset)
		{
			// The include count prefixes the list; every include is read in sequence with the
			// shared offset, so entry order matches the buffer.
			ushort includeNumber = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;

			Includes = new List<BleGattcInclude>(includeNumber);
			for (int i = 0; i < includeNumber; i++)
			{
				Includes.Add(new BleGattcInclude(data, ref offset));
			}
		}
	}
}
