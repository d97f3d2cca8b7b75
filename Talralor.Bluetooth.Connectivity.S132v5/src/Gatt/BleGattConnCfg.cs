/*
 * Per-connection GATT configuration that carries an ATT MTU for a connection configuration tag and
 * encodes the tag followed by the MTU.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatt
{
	public class BleGattConnCfg : BleConnCfg
	{
		#region Members
		private ushort attMtu;
		#endregion

		#region Properties
		public ushort AttMtu
		{
			get { return this.attMtu; }
			set { this.attMtu = value; }
		}
		#endregion

		#region Constructors
		public BleGattConnCfg(byte connCfgTag) : base(connCfgTag)
		{
			// A new configuration starts with an MTU of 23 until a caller sets AttMtu.
			this.AttMtu = 23;
		}
		#endregion

		public override DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			db.Add(this.ConnCfgTag);
			db.Add(this.AttMtu);
			return db;
		}
	}
}
