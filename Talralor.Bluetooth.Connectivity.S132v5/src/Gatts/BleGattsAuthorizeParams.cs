/*
 * Carries a reply to an authorization request (status, update flag, offset, length and optional
 * data) and encodes these in that order.
 */
using Talralor.Bluetooth.Connectivity.S132v5.Gatt;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsAuthorizeParams : IEncodable
	{
		#region Members
		private BleGattStatus gattStatus;
		private bool update;
		private ushort offset;
		private ushort length;
		private byte[] data;
		#endregion

		#region Properties
		public BleGattStatus GattStatus
		{
			get { return this.gattStatus; }
			set { this.gattStatus = value; }
		}

		public bool Update
		{
			get { return this.update; }
			set { this.update = value; }
		}

		public ushort Offset
		{
			get { return this.offset; }
			set { this.offset = value; }
		}

		public ushort Length
		{
			get { return this.length; }
			set { this.length = value; }
		}

		public byte[] Data
		{
			get { return this.data; }
			set { this.data = value; }
		}

		#endregion

		public DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			// The status goes out through a ushort cast. After Length, a presence byte of 0x01 and
			// then the data follow when Data is set; with null Data only 0x00 is written, and
			// Length is sent either way.
			db.Add((ushort)GattStatus);
			db.Add(Update);
			db.Add(Offset);
			db.Add(Length);
			if (Data != null)
			{
				db.Add((byte)0x01);
				db.Add(Data);
			}
			else
			{
				db.Add((byte)0x00);
			}
			return db;
		}
	}
}
