/*
 * Per-connection GATTS configuration that pairs a connection configuration tag with the
 * HvnTxQueueSize value.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gatts
{
	public class BleGattsConnCfg : BleConnCfg
	{
		#region Members
		private byte hvnTxQueueSize;
		#endregion

		#region Properties
		public byte HvnTxQueueSize
		{
			get { return this.hvnTxQueueSize; }
			set { this.hvnTxQueueSize = value; }
		}
		#endregion

		#region Constructors
		public BleGattsConnCfg(byte connCfgTag)
			: base(connCfgTag)
		{
			// A new configuration starts with a queue size of 1. Encode writes the tag and then
			// this single byte.
			this.HvnTxQueueSize = 1;
		}
		#endregion

		public override DataBlock Encode()
		{
			DataBlock db = new DataBlock();
			db.Add(this.ConnCfgTag);
			db.Add(this.HvnTxQueueSize);
			return db;
		}
	}
}
