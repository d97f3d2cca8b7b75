/*
 * Parses an attribute context record from a byte buffer, reading in a fixed order three UUIDs, a
 * service handle, a value handle and a one-byte attribute type. The caller's offset ends just past
 * the record.
 */
using System;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsAttrContext
	{
		#region Members
		private BleUuid serviceUuid;
		private BleUuid characteristicUuid;
		private BleUuid descriptionUuid;
		private ushort serviceHandle;
		private ushort valueHandle;
		private BleGattsAttrType type;
		#endregion

		#region Properties
		public BleUuid ServiceUuid
		{
			get { return this.serviceUuid; }
			set { this.serviceUuid = value; }
		}

		public BleUuid CharacteristicUuid
		{
			get { return this.characteristicUuid; }
			set { this.characteristicUuid = value; }
		}

		public BleUuid DescriptionUuid
		{
			get { return this.descriptionUuid; }
			set { this.descriptionUuid = value; }
		}

		public ushort ServiceHandle
		{
			get { return this.serviceHandle; }
			set { this.serviceHandle = value; }
		}

		public ushort ValueHandle
		{
			get { return this.valueHandle; }
			set { this.valueHandle = value; }
		}

		public BleGattsAttrType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}
		#endregion

		/// <summary>
		/// offset is shared by ref with each BleUuid constructor, so each UUID starts where the
		/// previous one stopped. The handles are then read little-endian and offset is stepped by 2
		/// in this constructor, because ReadUInt16LittleEndian receives the position without ref.
		/// The type byte is cast directly to BleGattsAttrType, and offset ends just after it.
		/// </summary>
		public BleGattsAttrContext(byte[] buffer, ref int offset)
		{
			ServiceUuid = new BleUuid(buffer, ref offset);
			CharacteristicUuid = new BleUuid(buffer, ref offset);
			DescriptionUuid = new BleUuid(buffer, ref offset);
			ServiceHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			offset += 2;
			ValueHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			offset += 2;
			this.Type = (BleGattsAttrType)buffer[offset++];
		}
	}
}
