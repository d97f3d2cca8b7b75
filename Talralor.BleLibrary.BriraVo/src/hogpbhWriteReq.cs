using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhWriteReq</summary>
	public class HogpbhWriteReq : IEncodable
	{
		/// <summary>Select what is to be written by local device. Should\nbe one HOGPD SVC:\n_HOGP_BOOT_KB_INPUT_NTF_CFG_\n_HOGP_BOOT_KB_OUTPUT_NTF_CFG_\n_HOGP_BOOT_MOUSE_INPUT_NTF_CFG_\n_HOGP_REPORT_NTF_CFG_,\n_HOGP_PROTO_MODE_ (protocol mode characteristic value), HOGPBH SVC:\n_HOGP_RD_SERV_CHANGED_NTF_CFG_ (service changed notification configuration\nfrom remote service).</summary>
		public byte Info
		{
			get
			{
				return _info;
			}

			private set
			{
				_info = value;
			}
		}

		/// <summary>Index of the HID Service instance.</summary>
		public byte HidIdx
		{
			get
			{
				return _hidIdx;
			}

			private set
			{
				_hidIdx = value;
			}
		}

		/// <summary class="berheading">Write command parameter. Shall be filled\nwith\n_HOGPBH_WRITE_, CAPVAL_WRITE_CMD value</summary>
		public byte WrCmd
		{
			get
			{
				return _wrCmd;
			}

			private set
			{
				_wrCmd = value;
			}
		}

		/// <summary>Data</summary>
		public HogpbhData Data
		{
			get
			{
				return _data;
			}

			private set
			{
				_data = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhWriteReq(byte info, byte hidIdx, byte wrCmd, HogpbhData data)
		{
			Info = info;
			HidIdx = hidIdx;
			WrCmd = wrCmd;
			Data = data;
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			// Info, HidIdx and WrCmd are single bytes, so they occupy bytes 0 to 2 with no gaps.
			result.Add(Info);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(HidIdx);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(WrCmd);
			while ((result.Count % (HogpbhData.Alignment)) != 0x0) result.Add((byte)0x00);
			// Data must be non-null and built through the constructor that matches Info, since
			// only that union member is encoded.
			result.Add(Data.Encode());

			// No trailing padding; the length follows the chosen union member.
			return result;
		}

		private byte _info;
		private byte _hidIdx;
		private byte _wrCmd;
		private HogpbhData _data;
	}
}
