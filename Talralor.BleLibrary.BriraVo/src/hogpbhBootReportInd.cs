/*
 * Decodes a boot report indication from a byte buffer. Two single-byte fields are read in order.
 * The offset is then rounded up to the report's alignment, and a nested HogpbhBootReport is
 * decoded from the same buffer, which moves the caller's offset along.
 */
using System;


namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
	/// <summary>hogpbhBootReportInd</summary>
	public class HogpbhBootReportInd
	{

		/// <summary>bit 0: Notification\n1: Indication</summary>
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

		/// <summary>Index of the HID service instance.</summary>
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

		/// <summary>Report length and data.</summary>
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


		/// <summary>Decoding constructor</summary>
		public HogpbhBootReportInd(byte[] data, ref int offset)
		{
			Info = Utility.ReadUInt8(data, offset++);
			HidIdx = Utility.ReadUInt8(data, offset++);
			// Rounds offset up to the next multiple of HogpbhBootReport.Alignment using (offset +
			// a - 1) / a * a; for example, offset 2 with a = 4 becomes 5 / 4 * 4 = 4.
			offset = (offset + HogpbhBootReport.Alignment - 1) / HogpbhBootReport.Alignment * HogpbhBootReport.Alignment;
			Report = new HogpbhBootReport(data, ref offset);
		}

		private byte _info;
		private byte _hidIdx;
		private HogpbhBootReport _report;
	}
}
