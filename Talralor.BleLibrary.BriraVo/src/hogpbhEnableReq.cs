namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhEnableReq</summary>
	public class HogpbhEnableReq : IEncodable
	{
		/// <summary>Connection type.\n0x00 Discovery profile\n0x01 Normal profile</summary>
		public byte ConType
		{
			get
			{
				return _conType;
			}

			private set
			{
				_conType = value;
			}
		}

		/// <summary>Number of handle range present in hids array.</summary>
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

		/// <summary>Handle range of HID service instance.</summary>
		public HidsArray Hids
		{
			get
			{
				return _hids;
			}

			private set
			{
				_hids = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhEnableReq(byte conType, byte hidsNb, HidsArray hids)
		{
			ConType = conType;
			HidsNb = hidsNb;
			Hids = hids;
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			// ConType and HidsNb are one byte each, so Hids is padded to its own alignment
			// straight after them.
			result.Add(ConType);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			// HidsNb is sent as given; nothing here ties it to the number of entries in Hids.
			result.Add(HidsNb);
			while ((result.Count % (HidsArray.Alignment)) != 0x0) result.Add((byte)0x00);
			// Hids must be non-null; Encode calls into it without a check.
			result.Add(Hids.Encode());

			// No final padding is added; the message ends right after Hids.
			return result;
		}

		private byte _conType;
		private byte _hidsNb;
		private HidsArray _hids;
	}
}
