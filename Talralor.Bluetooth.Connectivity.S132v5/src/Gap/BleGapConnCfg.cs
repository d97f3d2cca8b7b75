using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
	/// <summary>
	/// GAP connection configuration
	/// 
	/// This configuration structure is used with sd_ble_cfg_set() along with the BLE_CONN_CFG_GAP tag and when adding/editing GAP connection configurations for handover.
	/// </summary>
	public class BleGapConnCfg : BleConnCfg
	{
		/// <summary>
		/// Number of connections using this configuration.
		/// </summary>
		public byte ConnCount;
		/// <summary>
		/// Event length for connections using this configuration. (in units of 1.25 ms).
		/// </summary>
		public ushort EventLength;

		public BleGapConnCfg(byte connCfgTag) : base(connCfgTag)
		{
			this.ConnCount = 1;
			// 3 units of 1.25 ms is 3.75 ms per connection event.
			this.EventLength = 3;
		}

		/// <summary>
		/// Tag and count are one byte each, and the event length follows as a 16-bit value.
		/// </summary>
		public override DataBlock Encode()
		{
			return new DataBlock
			{
				ConnCfgTag,
				ConnCount,
				EventLength
			};
		}
	}
}
