using System;

using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
	/// <summary>
	/// Include Attribute
	/// 
	/// An include returned in a relationship discovery response.
	/// </summary>
	public class BleGattcInclude
	{
		/// <summary>
		/// Attribute handle of the include.
		/// </summary>
		public ushort Handle
		{
			get;
			private set;
		}
		/// <summary>
		/// Included service.
		/// </summary>
		public BleGattcService IncludedService
		{
			get;
			private set;
		}

		public BleGattcInclude(byte[] data, ref int offset)
		{
			// The include handle comes before the nested service, which consumes its own UUID and
			// handle range.
			this.Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			IncludedService = new BleGattcService(data, ref offset);
		}
	}
}
