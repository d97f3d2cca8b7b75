using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhReadInfoReq</summary>
	public class HogpbhReadInfoReq : IEncodable
	{

		/// <summary class="news">Select what is to be read by local device, HOGPD SVC:\n_HOGP_BOOT_KB_INPUT_NTF_CFG_\n_HOGP_BOOT_KB_OUTPUT_NTF_CFG_\n_HOGP_BOOT_MOUSE_INPUT_NTF_CFG_\n_HOGP_REPORT_NTF_CFG_,\n_HOGP_PROTO_MODE_ (protocol mode characteristic value), HOGPBH SVC:\n_HOGP_RD_SERV_CHANGED_NTF_CFG_ (service changed notification configuration\nfrom remote service).</summary>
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

		/// <summary>Index of HID Service instance.</summary>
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

		/// <summary>Encoding constructor</summary>
		public HogpbhReadInfoReq(byte info, byte hidIdx)
		{
			Info = info;
			HidIdx = hidIdx;
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			// Two single bytes with nothing else, so the encoded request is always exactly 2 bytes
			// and needs no padding.
			result.Add(Info);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			// HidIdx selects the HID service instance whose value Info asks for.
			result.Add(HidIdx);

			return result;
		}

		private byte _info;
		private byte _hidIdx;
	}
}
