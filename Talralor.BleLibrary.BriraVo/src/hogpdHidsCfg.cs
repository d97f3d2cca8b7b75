/*
 * Holds the configuration of one HID service instance and converts it to and from a padded binary
 * layout. Both directions visit the fields in one order: two single bytes, two Byte5Array values,
 * the HID information block and the external report reference. Each compound field is preceded by
 * padding to its own alignment. Encode also pads the end to the structure's overall alignment; the
 * decoder does not skip that tail, and HogpdHidsCfgArray instead realigns before decoding each
 * element.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpdHidsCfg</summary>
	public class HogpdHidsCfg : IEncodable
	{
		/// <summary>
		/// Gets alignment of this structure.
		/// </summary>
		public static int Alignment
		{
			get
			{
				// Gives the maximum over all member alignments; because HidsHidInfo and
				// HogpdExtRef both return 2, the result is always at least 2.
				return System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(System.Math.Max(1, 1), 1), Byte5Array.Alignment), Byte5Array.Alignment), HidsHidInfo.Alignment), HogpdExtRef.Alignment);
			}
		}


		/// <summary>HID service features bit field value</summary>
		public byte SvcFeatures
		{
			get
			{
				return _svcFeatures;
			}

			private set
			{
				_svcFeatures = value;
			}
		}

		/// <summary>number of report defined on this HID service instance error \nCODE_HTP_CFG_REPORTS_NUM</summary>
		public byte ReportNb
		{
			get
			{
				return _reportNb;
			}

			private set
			{
				_reportNb = value;
			}
		}

		/// <summary>Report Characteristic configuration\nCODE_HIDS_REPORT_CHAR\nCODE_HIDS_REPORT_IN\nCODE_HIDS_REPORT_OUT\nCODE_HIDS_REPORT_FEAT</summary>
		public Byte5Array ReportCharCfg
		{
			get
			{
				return _reportCharCfg;
			}

			private set
			{
				_reportCharCfg = value;
			}
		}

		/// <summary>Report identification number\nCODE_HIDS_REPORT_ID_NOT_USED</summary>
		public Byte5Array ReportId
		{
			get
			{
				return _reportId;
			}

			private set
			{
				_reportId = value;
			}
		}

		/// <summary>HID information offset value in attribute view</summary>
		public HidsHidInfo HidInfo
		{
			get
			{
				return _hidInfo;
			}

			private set
			{
				_hidInfo = value;
			}
		}

		/// <summary>External Report Reference attribute handle offset value in attribute view</summary>
		public HogpdExtRef ExtRef
		{
			get
			{
				return _extRef;
			}

			private set
			{
				_extRef = value;
			}
		}




		/// <summary>Encoding constructor</summary>
		public HogpdHidsCfg(byte svcFeatures, byte reportNb, Byte5Array reportCharCfg, Byte5Array reportId, HidsHidInfo hidInfo, HogpdExtRef extRef)
		{
			SvcFeatures = svcFeatures;
			ReportNb = reportNb;
			ReportCharCfg = reportCharCfg;
			ReportId = reportId;
			HidInfo = hidInfo;
			ExtRef = extRef;
		}

		/// <summary>Decoding constructor</summary>
		public HogpdHidsCfg(byte[] data, ref int offset)
		{
			// The two leading bytes are read back to back with no padding, matching the two
			// single-byte adds at the start of Encode.
			SvcFeatures = Utility.ReadUInt8(data, offset++);
			ReportNb = Utility.ReadUInt8(data, offset++);
			// Uses the rounding formula (offset + a - 1) / a * a. For example, offset 2 with a = 4
			// becomes 5 / 4 * 4 = 4, while with a = 1 or 2 it stays 2.
			offset = (offset + Byte5Array.Alignment - 1) / Byte5Array.Alignment * Byte5Array.Alignment;
			ReportCharCfg = new Byte5Array(data, ref offset);
			offset = (offset + Byte5Array.Alignment - 1) / Byte5Array.Alignment * Byte5Array.Alignment;
			ReportId = new Byte5Array(data, ref offset);
			// HidsHidInfo's own decoder also rounds the offset to an even value, so this step and
			// that one agree.
			offset = (offset + HidsHidInfo.Alignment - 1) / HidsHidInfo.Alignment * HidsHidInfo.Alignment;
			// Reads four bytes: a little-endian 16-bit value at an even offset, followed by two
			// single bytes.
			HidInfo = new HidsHidInfo(data, ref offset);
			offset = (offset + HogpdExtRef.Alignment - 1) / HogpdExtRef.Alignment * HogpdExtRef.Alignment;
			// HogpdExtRef reads two little-endian 16-bit values, each at an even offset, consuming
			// four bytes from an aligned start.
			ExtRef = new HogpdExtRef(data, ref offset);
		}

		/// <summary>Encode this structure.</summary>
		public DataBlock Encode()
		{
			var result = new DataBlock();

			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(SvcFeatures);
			while ((result.Count % (1)) != 0x0) result.Add((byte)0x00);
			result.Add(ReportNb);
			while ((result.Count % (Byte5Array.Alignment)) != 0x0) result.Add((byte)0x00);
			// Each padding loop mirrors a rounding step in the decoding constructor; if the
			// alignment changes on one side only, every later field is read from the wrong
			// position.
			result.Add(ReportCharCfg.Encode());
			while ((result.Count % (Byte5Array.Alignment)) != 0x0) result.Add((byte)0x00);
			result.Add(ReportId.Encode());
			while ((result.Count % (HidsHidInfo.Alignment)) != 0x0) result.Add((byte)0x00);
			result.Add(HidInfo.Encode());
			while ((result.Count % (HogpdExtRef.Alignment)) != 0x0) result.Add((byte)0x00);
			result.Add(ExtRef.Encode());

			// Finalize encoding by ensuring that size is multiple of largest attribute size
			while ((result.Count % (Alignment)) != 0x0) result.Add((byte)0x00);

			// Because of the trailing padding added above, the block length is a multiple of
			// Alignment, so elements encoded back to back by HogpdHidsCfgArray each start aligned.
			return result;
		}

		private byte _svcFeatures;
		private byte _reportNb;
		private Byte5Array _reportCharCfg;
		private Byte5Array _reportId;
		private HidsHidInfo _hidInfo;
		private HogpdExtRef _extRef;
	}
}
