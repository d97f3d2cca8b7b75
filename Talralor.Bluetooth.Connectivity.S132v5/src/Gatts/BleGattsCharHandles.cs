/*
 * Parses the four handles of a characteristic from a buffer: value, user descriptor, CCCD and
 * SCCD. The setters are private, so the values cannot change after parsing.
 */
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsCharHandles
	{
		#region Members
		private ushort valHandle;
		private ushort userDescHandle;
		private ushort cccdHandle;
		private ushort sccdHandle;
		#endregion

		#region Properties
		public ushort ValueHandle
		{
			get { return this.valHandle; }
			private set { this.valHandle = value; }
		}

		public ushort UserDescriptorHandle
		{
			get { return this.userDescHandle; }
			private set { this.userDescHandle = value; }
		}

		public ushort CccdHandle
		{
			get { return this.cccdHandle; }
			private set { this.cccdHandle = value; }
		}

		public ushort SccdHandle
		{
			get { return this.sccdHandle; }
			private set { this.sccdHandle = value; }
		}
		#endregion

		/// <summary>
		/// The four handles sit back to back as 16-bit little-endian values at offset, offset + 2,
		/// offset + 4 and offset + 6. offset is advanced once by 8 after all four reads, so the
		/// caller's position lands just past this block.
		/// </summary>
		public BleGattsCharHandles(byte[] buffer, ref int offset)
		{
			ValueHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset);
			UserDescriptorHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 2);
			CccdHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 4);
			SccdHandle = BufferAccess.ReadUInt16LittleEndian(buffer, offset + 6);
			offset += 8;
		}
	}
}
