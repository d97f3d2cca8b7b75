using System;
using System.Text;

using Talralor.Bluetooth.Connectivity.S132v5.Gatt;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Write Response Event
	///
	/// BLE_GATTC_EVT_WRITE_RSP event is generated when a Write Response is received indicating a successful write operation.
	/// </summary>
	public class BleGattcEvtWriteRsp : BleGattcEvtStatus
	{
		/// <summary>
		/// Attribute handle.
		/// </summary>
		public ushort Handle
		{
			get;
			private set;
		}
		/// <summary>
		/// Write Operation Type
		///
		/// Type of Write Operation requested by user/reported from peer.
		///
		/// GATT Operation          Acknowledge        Allow Signing    Parameters Valid
		/// BLE_GATT_OP_WRITE_REQ   Yes - by peer      No               Valid
		/// BLE_GATT_OP_WRITE_CMD   No                 Yes              Valid
		/// BLE_GATT_OP_SIGN_WRITE  No                 Yes              Valid
		/// BLE_GATT_OP_PREP_WRITE  No                 No               Invalid
		/// BLE_GATT_OP_EXEC_WRITE  No                 No               Partially
		/// </summary>
		public BleGattOp WriteOperation
		{
			get;
			set;
		}
		/// <summary>
		/// Attribute value offset. Ignored if WriteOperation is not BLE_GATT_OP_EXEC_WRITE.
		/// </summary>
		public ushort Offset
		{
			get;
			private set;
		}
		/// <summary>
		/// Attribute data. An empty data array will be supplied if no data is attached to the response.
		///
		/// Application data that should be written. The length and pointer can be NULL if Write Operation is BLE_GATT_OP_EXEC_WRITE.
		/// </summary>
		public byte[] Data
		{
			get;
			private set;
		}

		/// <summary>
		/// Layout after the status header is handle (2), operation (1), offset (2), length (2),
		/// then data; 7 bytes precede the value.
		/// </summary>
		public BleGattcEvtWriteRsp(BleEventId eventId, byte[] data, int offset)
			: base(eventId, data, ref offset)
		{
			Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			// The operation is one byte, unlike the 16-bit fields around it, so the offset
			// advances by 1 here.
			WriteOperation = (BleGattOp)data[offset++];
			Offset = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			ushort length = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			// Data is never null after parsing; a zero length gives an empty array.
			Data = new byte[length];
			Array.Copy(data, offset, Data, 0, length);
			offset += length;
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
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Attribute Handle:{0}", Handle));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Operation:{0}", WriteOperation));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Offset:{0}", Offset));
			// Data is left out of the summary when empty, so a response with no attached value
			// shows no "Data:" part.
			if (Data != null && Data.Length > 0)
			{
				if (eventInfo.Length > 0)
				{
					eventInfo.Append(", ");
				}
				eventInfo.Append(string.Format("Data:0x{0}", BinaryString.ToString(Data)));
			}
			return eventInfo.ToString();
		}
	}
}
