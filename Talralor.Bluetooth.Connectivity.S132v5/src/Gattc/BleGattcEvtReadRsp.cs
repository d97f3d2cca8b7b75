/*
 * Decodes a GATT client read-response event from a received byte buffer and turns it into a
 * one-line summary. The base constructor reads the shared fields first and moves the offset past
 * them. This constructor then reads the attribute handle, the value offset, a value length and the
 * value bytes that follow. GetEventInfo joins the base fields and these fields into one
 * comma-separated string.
 */
using System;
using System.Text;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Read Response Event
	/// 
	/// BLE_GATTC_EVT_READ_RSP event is generated when an attribute value is returned in response to an ATT Read_Req.
	/// </summary>
	public class BleGattcEvtReadRsp : BleGattcEvtStatus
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
		/// Attribute value offset.
		/// </summary>
		public ushort Offset
		{
			get;
			private set;
		}
		/// <summary>
		/// Attribute data.
		/// </summary>
		public byte[] Data
		{
			get;
			private set;
		}

		public BleGattcEvtReadRsp(BleEventId eventId, byte[] data, int offset)
			: base(eventId, data, ref offset)
		{
			// Each field here is a 16-bit little-endian value, read in a fixed order: handle,
			// offset, then length.
			Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			Offset = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			ushort length = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			// The 16-bit length sets the array size: bytes 0x05 0x00 copy 5 value bytes, while a
			// length of 0 gives an empty array rather than null.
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
			eventInfo.Append(string.Format("Offset:{0}", Offset));
			if (eventInfo.Length > 0)
			{
				eventInfo.Append(", ");
			}
			eventInfo.Append(string.Format("Data:0x{0}", BinaryString.ToString(Data)));
			return eventInfo.ToString();
		}
	}
}
