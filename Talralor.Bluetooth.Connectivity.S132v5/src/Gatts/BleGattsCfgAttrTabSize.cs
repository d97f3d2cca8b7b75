/*
 * Configuration entry holding the attribute table size, encoded as a single uint.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsCfgAttrTabSize : BleCfg
	{
		#region Members
		private uint attrTabSize;
		#endregion

		#region Properties
		public uint AttrTabSize
		{
			get { return this.attrTabSize; }
			set { this.attrTabSize = value; }
		}
		#endregion

		public BleGattsCfgAttrTabSize()
		{
			// Starts at 0x580 unless the caller changes AttrTabSize.
			this.AttrTabSize = (uint)0x580;
		}

		public override DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			db.Add(this.AttrTabSize);
			return db;
		}
	}
}
