using System;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Service Attribute
	///
	/// Either a primary or secondary service. By its location in the GATT table, it may be specified at a remote server as primary or secondary.
	/// </summary>
	public class BleGattcService
	{
		/// <summary>
		/// Service UUID.
		/// </summary>
		public BleUuid Uuid
		{
			get;
			private set;
		}
		/// <summary>
		/// Service handle range.
		/// 
		/// A range of attribute handles, from x to y where x <= y.
		/// </summary>
		public BleGattcHandleRange HandleRange
		{
			get;
			private set;
		}

		public BleGattcService(byte[] data, ref int offset)
		{
			// UUID must be read before the handle range; both advance the shared offset.
			Uuid = new BleUuid(data, ref offset);
			HandleRange = new BleGattcHandleRange(data, ref offset);
		}

		public override string ToString()
		{
			// Prints the range as start-end, e.g. "Handle: 1-5".
			return string.Format("UUID:0x{0:X4} Handle: {1}-{2}", Uuid, HandleRange.StartHandle, HandleRange.EndHandle);
		}
	}
}
