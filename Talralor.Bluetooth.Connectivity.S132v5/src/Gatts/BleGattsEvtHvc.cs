/*
 * Event that carries an attribute handle read after the base connection event fields, plus a
 * summary string built from the connection and attribute handles.
 */
using System.Text;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsEvtHvc : BleGattsEvt
	{
		#region Members
		private ushort attrHandle;
		#endregion

		#region Properties
		public ushort AttributeHandle
		{
			get { return this.attrHandle; }
			private set { this.attrHandle = value; }
		}
		#endregion

		#region Constructors
		public BleGattsEvtHvc(BleEventId eventId, byte[] data, int offset) : base(eventId, data, ref offset)
		{
			AttributeHandle = BufferAccess.ReadUInt16LittleEndian(data, offset);
			offset += 2;
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// The separator check always finds text from the first AppendFormat, so the output looks
		/// like "Connection Handle:1, Attribute Handle:12".
		/// </summary>
		protected override string GetEventInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Connection Handle:{0}", ConnectionHandle);

			if (sb.Length > 0)
			{
				sb.Append(", ");
			}

			sb.AppendFormat("Attribute Handle:{0}", AttributeHandle);

			return sb.ToString();
		}
		#endregion
	}
}
