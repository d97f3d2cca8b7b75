using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	/// <summary>
	/// Read request event: attribute handle, UUID, then read offset, decoded in that order.
	/// </summary>
	public class BleGattsEvtRead : BleGattsEvt
	{
		#region Members
		private ushort attrHandle;
		private BleUuid uuid;
		private ushort offset;
		#endregion

		#region Properties
		public ushort AttributeHandle
		{
			get { return this.attrHandle; }
			private set { this.attrHandle = value; }
		}

		public BleUuid Uuid
		{
			get { return this.uuid; }
			private set { this.uuid = value; }
		}

		public ushort Offset
		{
			get { return this.offset; }
			private set { this.offset = value; }
		}
		#endregion

		#region Constructors
		public BleGattsEvtRead(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			AttributeHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
			// The UUID decoder advances offset by its own encoded length, so the read offset comes
			// after it, not at a fixed position.
			Uuid = new BleUuid(data, ref offset);
			Offset = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
		}
		#endregion
	}
}
