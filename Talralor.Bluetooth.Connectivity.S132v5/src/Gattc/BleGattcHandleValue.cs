using System;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Handle/Value pair
	/// 
	/// An attribute handle and its value.
	///
	/// </summary>
	public class BleGattcHandleValue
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
		/// Attribute value.
		/// </summary>
		public byte[] Value
		{
			get;
			private set;
		}

		/// <summary>
		/// The value length is supplied by the caller because the buffer holds no length here; the
		/// offset advances by 2 plus valueLength.
		/// </summary>
		public BleGattcHandleValue(byte[] data, ref int offset, int valueLength)
		{
			Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;

			Value = new byte[valueLength];
			Array.Copy(data, offset, Value, 0, valueLength);
			offset += valueLength;
		}
	}
}
