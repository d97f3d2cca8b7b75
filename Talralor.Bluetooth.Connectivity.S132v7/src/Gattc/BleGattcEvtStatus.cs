using System;
using System.Text;

using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
	/// <summary>
	/// Base class for Gattc events containing basic status information
	/// </summary>
	public class BleGattcEvtStatus : BleGattcEvt
	{
		/// <summary>
		/// ATT Error Code or SoftDevice Error Code if BLE_ERROR_GATTC_PROC_NOT_PERMITTED is reported on an Attribute Protocol request.
		/// </summary>
		public BleGattStatus GattStatus
		{
			get;
			private set;
		}
		public ushort ErrorHandle
		{
			get;
			private set;
		}

		/// <summary>
		/// Reads the status and error handle after the base header and advances the caller's offset
		/// by 4, so derived constructors continue right after these fields.
		/// </summary>
		public BleGattcEvtStatus(BleEventId eventId, byte[] data, ref int offset) : base(eventId, data, ref offset)
		{
			// The raw 16-bit value is cast without range checks, so unknown codes survive as
			// unnamed enum values.
			GattStatus = (BleGattStatus)BufferAccess.ReadUInt16LittleEndian(data, offset); offset += 2;
			ErrorHandle = BufferAccess.ReadUInt16LittleEndian(data, offset); offset += 2;
		}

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
			return eventInfo.ToString();
		}
	}
}
