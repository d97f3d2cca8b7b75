using System;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Attribute Handle Range
	///
	/// A range of attribute handles, from x to y where x <= y.
	/// </summary>
	public class BleGattcHandleRange : IEncodable
	{
		/// <summary>
		/// Start handle of range, 0x0001 - 0xFFFF.
		/// </summary>
		public ushort StartHandle
		{
			get;
			private set;
		}
		/// <summary>
		/// End handle of range, 0x0000 - 0xFFFF.
		/// </summary>
		public ushort EndHandle
		{
			get;
			private set;
		}

		public BleGattcHandleRange(ushort startHandle, ushort endHandle)
		{
			StartHandle = startHandle;
			EndHandle = endHandle;
		}

		/// <summary>
		/// Reads start then end, 4 bytes in total, and moves the caller's offset past them; x &lt;=
		/// y is not checked.
		/// </summary>
		public BleGattcHandleRange(byte[] data, ref int offset)
		{
			StartHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			EndHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
		}

		/// <summary>
		/// Encodes start then end in the same order the parsing constructor reads them.
		/// </summary>
		public DataBlock Encode()
		{
			return new DataBlock
			{
				StartHandle,
				EndHandle
			};
		}
	}
}
