using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
	/// <summary>
	/// Configuration for BLE roles count.
	///
	/// This configuration structure is used with sd_ble_cfg_set() along with the BLE_GAP_CFG_ROLE_COUNT tag to configure the
	/// maximum number of BLE roles in the system.
	/// 
	/// The default role count is 1 peripheral, 3 central, 1 central security.
	/// </summary>
	public class BleGapCfgRoleCount : BleCfg
	{
		/// <summary>
		/// Maximum number of concurrent peripheral roles.
		/// </summary>
		public byte PeriphRoleCount
		{
			get;
			set;
		}
		/// <summary>
		/// Maximum number of concurrent central roles.
		/// </summary>
		public byte CentralRoleCount
		{
			get;
			set;
		}
		/// <summary>
		/// Maximum number of concurrent central roles with security support (can initiate pairing).
		/// </summary>
		public byte CentraSecCount
		{
			get;
			set;
		}

		/// <summary>
		/// Defaults match the summary: 1 peripheral, 3 central, 1 central security.
		/// </summary>
		public BleGapCfgRoleCount()
		{
			this.PeriphRoleCount = 1;
			this.CentralRoleCount = 3;
			this.CentraSecCount = 1;
		}

		/// <summary>
		/// Three bytes in declared order: peripheral, central, central security.
		/// </summary>
		public override DataBlock Encode()
		{
			return new DataBlock
			{
				PeriphRoleCount,
				CentralRoleCount, 
				CentraSecCount
			};
		}
	}
}
