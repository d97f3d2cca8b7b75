/*
 * Configuration entry that turns the ServiceChanged flag into one byte.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsCfgServiceChanged : BleCfg
	{
		#region Members
		private bool serviceChanged;
		#endregion

		#region Properties
		public bool ServiceChanged
		{
			get { return this.serviceChanged; }
			set { this.serviceChanged = value; }
		}
		#endregion

		public BleGattsCfgServiceChanged()
			: base()
		{
		
		}

		public override DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			// true encodes as 0x01. false, which is also the value of a new instance, encodes as
			// 0x00.
			db.Add((byte)((ServiceChanged) ? 0x01 : 0x00));
			return db;
		}
	}
}
