/*
 * Encodes a database configuration: a one-byte HID service count followed by the configuration
 * array, which is padded so that it starts on its element alignment. Only encoding is provided
 * here.
 */
namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdDbCfg</summary>
	public class HogpdDbCfg : IEncodable
	{

		/// <summary>Number of HIDS to be added in the HOGPD</summary>
		public byte HidsNb
		{
			get
			{
				return _hidsNb;
			}

			private set
			{
				_hidsNb = value;
			}
		}

		/// <summary>HOGPD Service Configuration</summary>
		public HogpdHidsCfgArray Cfg
		{
			get
			{
				return _cfg;
			}

			private set
			{
				_cfg = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpdDbCfg(byte hidsNb, HogpdHidsCfgArray cfg)
		{
			HidsNb = hidsNb;
			Cfg = cfg;
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(HidsNb);
			while ((result.Count % (HogpdHidsCfgArray.Alignment)) != 0x0) result.Add((byte)0x00);
			// HogpdHidsCfgArray.Alignment is at least 2, because HidsHidInfo and HogpdExtRef both
			// report 2. The loop above therefore puts at least one zero byte after the count byte.
			// The array encodes its own fixed element count whatever HidsNb holds.
			result.Add(Cfg.Encode());

			return result;
		}

		private byte _hidsNb;
		private HogpdHidsCfgArray _cfg;
	}
}
