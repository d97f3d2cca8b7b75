using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gatts
{
	/// <summary>
	/// Client's ATT MTU request. The offset the base leaves behind points at the client RX MTU.
	/// </summary>
	public class BleGattsEvtExchangeMtuRequest : BleGattsEvt
	{
		#region Members
		private ushort clientRxMtu;
		#endregion

		#region Properties
		public ushort ClientRxMtu
		{
			get { return this.clientRxMtu; }
			private set { this.clientRxMtu = value; }
		}
		#endregion

		#region Constructors
		public BleGattsEvtExchangeMtuRequest(BleEventId eventId, byte[] data, int offset)
			: base(eventId, data, ref offset)
		{
			ClientRxMtu = BufferAccess.ReadUInt16LittleEndian(data, offset);
			// The offset is a value parameter here, so this advance is not seen by the caller.
			offset += 2;
		}
		#endregion
	}
}
