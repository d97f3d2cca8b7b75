using System;

using Talralor.Bluetooth.Connectivity.S132v5.Gatt;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Write Operation Parameters
	///
	/// Initiate a GATT Write Procedure to peer (BLE_GATT_OP_WRITE_REQ, BLE_GATT_OP_WRITE_CMD, BLE_GATT_OP_SIGN_WRITE_CMD), 
	/// or send Prepare Write Request (BLE_GATT_OP_PREP_WRITE_REQ), 
	/// or send Execute Write Request (BLE_GATT_OP_EXEC_WRITE_REQ).
	/// </summary>
	public class BleGattcWriteParams : IEncodable
	{
		/// <summary>
		/// Type of Write Operation.
		/// </summary>
		public BleGattOp WriteOperation
		{
			get;
			set;
		}
		/// <summary>
		/// BLE_GATT_EXEC_WRITE_FLAG_*. Ignored if WriteOperation is not BLE_GATT_OP_EXEC_WRITE_REQ.
		/// </summary>
		public BleGattExecWriteFlag Flags
		{
			get;
			set;
		}
		/// <summary>
		/// Handle to write in the peer.
		/// </summary>
		public ushort Handle
		{
			get;
			set;
		}
		/// <summary>
		/// Offset into the attribute value to be written.
		/// </summary>
		public ushort Offset
		{
			get;
			set;
		}
		/// <summary>
		/// Application data that should be written. Can be NULL if Write Operation is BLE_GATT_OP_EXEC_WRITE_REQ.
		/// </summary>
		public byte[] Data
		{
			get;
			set;
		}

		public BleGattcWriteParams()
		{
			this.Offset = 0;
			// Defaults to cancel so an execute write with unset flags discards prepared writes.
			this.Flags = BleGattExecWriteFlag.BLE_GATT_EXEC_WRITE_FLAG_PREPARED_CANCEL;
		}

		public DataBlock Encode()
		{
			DataBlock data = new DataBlock();
			data.Add((byte)WriteOperation);
			data.Add((byte)Flags);
			data.Add(Handle);
			data.Add(Offset);
			// A present-data marker of 0x01 follows the length; null encodes length 0 and marker
			// 0x00 with no data bytes, while an empty array still encodes marker 0x01.
			if (Data != null)
			{
				// The length is cast to ushort, so data longer than 65535 bytes would wrap.
				data.Add((ushort)Data.Length);
				data.Add((byte)0x01);
				data.Add(Data);
			}
			else
			{
				data.Add((ushort)0x0000);
				data.Add((byte)0x00);
			}
			return data;
		}
	}
}
