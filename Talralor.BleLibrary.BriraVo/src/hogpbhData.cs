namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhData</summary>
	public class HogpbhData : IEncodable
	{
		/// <summary>
		/// Gets alignment of this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				// Fixed at 2 for the 16-bit NtfCfg, the widest union member written directly here.
				return 2;
			}
		}


		// Select which value is available in the data union
		// 0: protoMode contains valid data
		// 1: ntfCfg contains valid data
		// 2: report contains valid data
		private enum DataKind
		{
			// protoMode is available
			ProtoMode = 0,

			// ntfCfg is available
			NtfCfg = 1,

			// report is available
			Report = 2,
		}

		/// <summary>HID protocol mode.\nCODE_HOGP_BOOT_MODE_PROTOCOL\nCODE_HOGP_BOOT_MODE_PROTOCOL\nCODE_HOGP_REPORT_PROTOCOL</summary>
		public byte ProtoMode
		{
			get
			{
				return _protoMode;
			}

			private set
			{
				_protoMode = value;
			}
		}

		/// <summary>Notification configuration.\nCODE_HIDS_REPORT_NTF_DISABLED\nCODE_HIDS_REPORT_NTF_ENABLED</summary>
		public ushort NtfCfg
		{
			get
			{
				return _ntfCfg;
			}

			private set
			{
				_ntfCfg = value;
			}
		}

		/// <summary>Report content.</summary>
		public HogpbhBootReport Report
		{
			get
			{
				return _report;
			}

			private set
			{
				_report = value;
			}
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhData(byte protoMode)
		{
			// Select the valid union field
			_kind = DataKind.ProtoMode;

			ProtoMode = protoMode;

			// Initialize other union field
			NtfCfg = 0;
			Report = null;
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhData(ushort ntfCfg)
		{
			// Select the valid union field
			_kind = DataKind.NtfCfg;

			NtfCfg = ntfCfg;

			// Initialize other union field
			ProtoMode = 0;
			Report = null;
		}

		/// <summary>Encoding constructor</summary>
		public HogpbhData(HogpbhBootReport report)
		{
			// Select the valid union field
			_kind = DataKind.Report;

			Report = report;

			// Initialize other union field
			ProtoMode = 0;
			NtfCfg = 0;
		}

		/// <summary>Decoding constructor</summary>
		public HogpbhData(byte[] data, ref int offset)
		{
			// The received bytes do not say which union member they hold, so all three
			// interpretations are attempted; any that fails to decode keeps its default.
			try
			{
				// Offset is not advanced; ProtoMode, NtfCfg and Report all read from the same
				// starting position.
				ProtoMode = Utility.ReadUInt8(data, offset);
			}
			catch { }
			try
			{
				// NtfCfg is read at the next even offset, e.g. offset 5 reads from 6.
				var ntfCfgOffset = (offset + 1) / 2 * 2;
				NtfCfg = Utility.ReadUInt16LittleEndian(data, ntfCfgOffset);
			}
			catch { }
			try
			{
				// A copy of offset is passed so the caller's offset does not move past the union.
				var reportOffset = offset;
				Report = new HogpbhBootReport(data, ref reportOffset);
			}
			catch { }
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			var unionBlock = new DataBlock();
			switch (_kind)
			{
				case DataKind.ProtoMode:
					unionBlock.Add(ProtoMode);
					break;

				case DataKind.NtfCfg:
					unionBlock.Add(NtfCfg);
					break;

				case DataKind.Report:
					// Replaces the block, so Report must be non-null when _kind is Report.
					unionBlock = Report.Encode();
					break;
			}

			// No trailing padding is added; the size depends on the selected member.
			result.Add(unionBlock);

			return result;
		}

		private HogpbhData.DataKind _kind;
		private byte _protoMode;
		private ushort _ntfCfg;
		private HogpbhBootReport _report;
	}
}
